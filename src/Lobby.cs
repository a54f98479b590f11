/*
 * Client-side record of one game lobby: its players keyed by id, the settings, and the host.
 * Joining, leaving, sitting and standing change each player's lobby, seat and ready state and
 * raise LobbyUpdated. When the last player leaves, LobbyAbandoned is raised in place of
 * LobbyUpdated, and if the host leaves, the longest-present remaining player becomes host.
 */
using System.Collections.Generic;
using Tempest.Messages;
namespace Tempest.Client
{
	public class Lobby
	{
		private int lobbyId, hostId;
		public int LobbyId{get{return lobbyId;}}
		public GameType GameType {get;set;}
		
		/// <summary>
		/// Enumerated lazily from the dictionary on every access, so the result follows current
		/// seat state and is in no guaranteed order.
		/// </summary>
		public IEnumerable<Player> Players
		{
			get
			{
				foreach(var player in playersById.Values)
				{
					if(player.IsSeated)	yield return player;
				}
			}
		}
		public IEnumerable<Player> Observers
		{
			get
			{
				foreach(var player in playersById.Values)
				{
					if(!player.IsSeated)	yield return player;
				}
			}	
		}
		/// <summary>
		/// Counts by walking Players each time, so the cost grows with the lobby size.
		/// </summary>
		public int NumSeatedPlayers
		{
			get
			{
				int count = 0;
				foreach(var player in Players)
				{
					++count;
				}
				return count;
			}
		}
		public int MillisecondsPerSquare {get;set;}
		public int MillisecondsForWait {get;set;}
		public bool Rated {get;set;}
		public int TeamConfiguration {get;set;}
		public int HostId{get{return hostId;}}
		public bool IsPrivate {get;set;}
		public bool IsInvited {get;set;}
		/// <summary>
		/// Types not listed here give 0.
		/// </summary>
		public int MaxPlayers 
		{
			get
			{
				switch(GameType)
				{
					case GameType.Standard: return 2;
					case GameType.StandardFourWay: return 2;
					case GameType.Crazyhouse: return 2;
					case GameType.FourPlayerStandard: return 4;
					case GameType.FourPlayerCrazyhouse: return 4;
					case GameType.Bughouse: return 4;
				}
				return 0;
			}
		}
		public event LobbyUpdatedDelegate LobbyUpdated;
		public event LobbyUpdatedDelegate LobbyAbandoned;

		/// <summary>
		/// The dictionary gives lookup by id, and the list keeps join order, which RemovePlayer
		/// relies on to choose the next host.
		/// </summary>
		private Dictionary<int, Player> playersById = new Dictionary<int, Player>();
		private List<Player> players = new List<Player>();
		public Lobby(int lobbyId, GameType type)
		{
			this.lobbyId = lobbyId;
			this.GameType = type;
		}
		/// <summary>
		/// A player whose id is already present is ignored with no event; a newly added player
		/// starts unseated, not ready, at position -1.
		/// </summary>
		public void AddPlayer(Player player)
		{
			if(!playersById.ContainsKey(player.PlayerId))
			{
				playersById.Add(player.PlayerId, player);
				players.Add(player);
				player.Lobby = this;
				player.IsReady = false;
				player.IsSeated = false;
				player.Position = -1;
				if(LobbyUpdated != null)
					LobbyUpdated(this);
			}
		}
		public void RemovePlayer(Player player)
		{
			bool removed = playersById.Remove(player.PlayerId);
			players.Remove(player);
			if(removed)
			{

				player.Lobby = null;
				player.IsReady = false;
				player.IsSeated = false;
				player.Position = -1;
				if(playersById.Count == 0)
				{
					if(LobbyAbandoned != null)
						LobbyAbandoned(this);
				}else
				{
					// players[0] is the earliest joiner still present, and the list cannot be
					// empty here because the abandoned branch handles a count of zero.
					if(player.PlayerId == HostId) hostId = players[0].PlayerId;
					if(LobbyUpdated != null)
						LobbyUpdated(this);
				}
			}
		}
		public void PlayerSat(Player player, int position)
		{
			player.IsSeated = true;
			player.Position = position;
			if(LobbyUpdated != null)
				LobbyUpdated(this);
		}

		public void PlayerStood(Player player)
		{
			player.IsSeated = false;
			player.IsReady = false;
			player.Position = -1;
			if(LobbyUpdated != null)
				LobbyUpdated(this);
		}
		public Player GetPlayer(int playerId)
		{
			Player player;
			if(playersById.TryGetValue(playerId, out player))
				return player;
			return null;
		}
		public void OnNewHost(int playerId)
		{
			hostId = playerId;
		}
		/// <summary>
		/// Every player's ready flag is cleared, since readiness was given under the old settings.
		/// </summary>
		public void ChangeSettings(LobbySettings settings)
		{
			GameType = settings.GameType;
			TeamConfiguration = settings.TeamConfiguration;
			MillisecondsPerSquare = settings.MillisecondsPerSquare;
			MillisecondsForWait = settings.MillisecondsForWait;
			Rated = settings.IsRated;
			IsPrivate = settings.IsPrivate;
			foreach(Player p in players)
			{
				p.IsReady = false;
			}
			ForceUpdate();
		}
		public void ForceUpdate()
		{
			if(LobbyUpdated != null)
				LobbyUpdated(this);
		}
	}
}
