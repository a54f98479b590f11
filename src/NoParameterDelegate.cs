/*
 * Declares the callback shape for events that take no arguments and return nothing.
 */
namespace Tempest.Client
{
    public delegate void NoParameterDelegate();
}
