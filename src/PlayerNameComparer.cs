/*
 * Orders players by name and puts members of the given lobby ahead of everyone else; with no
 * lobby, it is a plain name sort.
 */
using System.Collections.Generic;

namespace Tempest.Client
{
	public class PlayerNameComparer : IComparer<Player>
	{
		readonly Lobby lobby;

		public PlayerNameComparer(Lobby currentLobby)
		{
			lobby = currentLobby;
		}

		public int Compare(Player a, Player b)
		{
			if (lobby == null)
			{
				return string.Compare(a.Name, b.Name);
			}
			if (a.Lobby == lobby && b.Lobby != lobby)
			{
				return -1;
			}
			if (b.Lobby == lobby && a.Lobby != lobby)
			{
				return 1;
			}
			return string.Compare(a.Name, b.Name);
		}
	}
}
