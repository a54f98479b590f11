using System.Collections.Generic;
using Tempest.Messages;

namespace Tempest.Client
{
	public class PlayerRatingComparer : IComparer<Player>
	{
		readonly Lobby lobby;
		readonly GameType gameType;

		public PlayerRatingComparer(Lobby currentLobby, GameType gameType)
		{
			lobby = currentLobby;
			this.gameType = gameType;
		}
		
		/// <summary>
		/// Sorts highest rating first, with players who have at least 20 games ahead of those with
		/// fewer.
		/// </summary>
		public int Compare(Player a, Player b)
		{
			if (ReferenceEquals(a, b))
			{
				return 0;
			}
			Record recordA = a.GetRecord(gameType);
			Record recordB = b.GetRecord(gameType);
			if (recordA.TotalGames >= 20 && recordB.TotalGames < 20)
			{
				return -1;
			}
			if (recordB.TotalGames >= 20 && recordA.TotalGames < 20)
			{
				return 1;
			}
			// Equal ratings fall back to name order, so two distinct players never compare as
			// equal and the order is the same whichever is passed first.
			return recordA.Rating > recordB.Rating ? -1 : recordA.Rating < recordB.Rating ? 1 : string.Compare(a.Name, b.Name);
		}
	}
}
