/*
 * Generic factories that map an identifier to a creation delegate and call it on Create. Register
 * throws if the identifier is already registered, Create throws if it is not registered, and
 * Unregister of an unknown identifier does nothing.
 */
using System;
using System.Collections.Generic;
namespace Tempest.Client
{
	public class OutsourceFactory<Identifier, Type>
	{
		public delegate Type CreationDelegate();
		public void Register(Identifier identifier, CreationDelegate creator)
		{
			creationFunctions.Add(identifier, creator);
		}
		public void Unregister(Identifier identifier)
		{
			creationFunctions.Remove(identifier);
		}
		public Type Create(Identifier identifier)
		{
			return creationFunctions[identifier]();
		}
		private Dictionary<Identifier, CreationDelegate> creationFunctions = new Dictionary<Identifier,CreationDelegate>();
	}
	/// <summary>
	/// Same as above, except the delegate takes one argument, which Create passes through
	/// unchanged.
	/// </summary>
	public class OutsourceFactory<Identifier, Type, Parameter>
	{
		public delegate Type CreationDelegate(Parameter parameter);
		public void Register(Identifier identifier, CreationDelegate creator)
		{
			creationFunctions.Add(identifier, creator);
		}
		public void Unregister(Identifier identifier)
		{
			creationFunctions.Remove(identifier);
		}
		public Type Create(Identifier identifier, Parameter parameter)
		{
			return creationFunctions[identifier](parameter);
		}
		private Dictionary<Identifier, CreationDelegate> creationFunctions = new Dictionary<Identifier,CreationDelegate>();
	}
}
