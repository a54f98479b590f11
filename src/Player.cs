/*
 * Holds the client's view of a player: a fixed identity, lobby and seat state, and for each game
 * type a win, loss and draw record with a rating.
 */
using System.Collections.Generic;
using Tempest.Messages;

namespace Tempest.Client
{
	public struct Record
	{
		public GameType GameType;
		public int Wins;
		public int Losses;
		public int Draws;
		public double Rating;
		/// <summary>
		/// TotalGames is computed, not stored, so it always matches the three counts; for example,
		/// 5 wins, 3 losses and 2 draws give 10.
		/// </summary>
		public int TotalGames
		{
			get { return Wins + Losses + Draws; }
		}
	}

	public class Player
	{
		public const int Position0 = 0;
		public const int Position1 = 1;
		public const int Position2 = 2;
		public const int Position3 = 3;

		readonly int playerId;
		readonly string name;
		readonly bool isAdmin;
		public int PlayerId
		{
			get { return playerId; }
		}
		public string Name
		{
			get { return name; }
		}
		public Lobby Lobby
		{
			get;
			set;
		}
		public bool IsSeated
		{
			get;
			set;
		}
		public int Position
		{
			get;
			set;
		}
		public bool IsReady
		{
			get;
			set;
		}
		public bool IsAdmin
		{
			get { return isAdmin; }
		}
		public bool IsIgnored
		{
			get;
			set;
		}
		public bool IsHost
		{
			// False whenever the player has no lobby.
			get { return Lobby != null && Lobby.HostId == PlayerId; }
		}

		protected Dictionary<GameType, Record> records = new Dictionary<GameType, Record>();

		public Player(int playerId, string name, bool isAdmin)
		{
			this.playerId = playerId;
			this.name = name;
			this.isAdmin = isAdmin;
			// -1 marks a player with no seat; seats run from 0 to 3.
			Position = -1;
		}

		public void SetRecord(PlayerRecord record)
		{
			Record rec = new Record
							 {
								GameType = record.GameType,
								Wins = record.Wins,
								Losses = record.Losses,
								Draws = record.Draws,
								Rating = record.Rating
							 };
			// A later record for the same game type replaces the earlier one.
			if (!records.ContainsKey(record.GameType))
			{
				records.Add(record.GameType, rec);
			}
			else
			{
				records[record.GameType] = rec;
			}
		}

		public Record GetRecord(GameType type)
		{
			Record rec;
			if (records.TryGetValue(type, out rec))
			{
				return rec;
			}
			// A player with no record for the type gets zero counts and the default rating, so
			// callers never have to check for a missing entry.
			return new Record { GameType = type, Rating = Ratings.DefaultRating };
		}
	}
}
