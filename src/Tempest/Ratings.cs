/*
 * Computes rating changes for a finished game from each player's rating, team, game count and
 * result. Players are grouped into teams, and any team with an aborted player is dropped. Each
 * team's average rating is compared with every opposing team's average to get an expected score.
 * The gap between that and the actual result is scaled by a rating-dependent K factor. The team
 * change is then damped for a loss or draw against inexperienced opponents, scaled up for players
 * with under 20 games, and returned in input order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace Tempest
{
	public abstract class Ratings
	{
		public const int DefaultRating = 1500;

		/// <summary>
		/// Rating, Team, TotalGames and Result are inputs; ComputeRatingChanges fills RatingChange.
		/// </summary>
		public class PlayerRatingChangeState
		{
			public double Rating {get;set;}
			public int Team {get;set;}
			public int TotalGames {get;set;}
			public WinLossDraw Result {get;set;}
			public double RatingChange {get;set;}
		}

		public enum WinLossDraw
		{
			Win,
			Loss,
			Draw,
			Abort
		}
		/// <summary>
		/// Maps a player's reported status to a rating outcome; Win, Draw and Abort keep their
		/// meaning, anything else (Timeout among them) is Loss.
		/// </summary>
		public static WinLossDraw GetWinLossDraw(Messages.PlayerResult status)
		{
			if(status == Messages.PlayerResult.Win)
			{
				return WinLossDraw.Win;
			}
			if(status == Messages.PlayerResult.Draw)
			{
				return WinLossDraw.Draw;
			}
			if(status == Messages.PlayerResult.Abort)
			{
				return WinLossDraw.Abort;
			}
			return WinLossDraw.Loss;
		}
		/// <summary>
		/// With fewer than two rated teams, for example every opponent aborted, every change is 0.
		/// </summary>
		public static double[] ComputeRatingChanges(PlayerRatingChangeState[] players)
		{
			List<Team> teams = GetTeams(players);
			if(teams.Count < 2) return new double[players.Length];
			return ComputeRatingChanges(players, teams);
		}
		public static double[] ComputeRatingChanges(PlayerRatingChangeState[] players, List<Team> teams)
		{
			foreach(Team team in teams)
			{
				double teamBaseRatingChange = team.GetRatingChange(teams);
				double opponentMod = 1.0;
				if(team.Result == WinLossDraw.Loss || team.Result == WinLossDraw.Draw)
				{
					opponentMod = team.GetAverageOpponentMod(teams);
				}
				// opponentMod is 1 after a win, giving a multiplier of 1. After a loss against
				// teams whose weakest member has 0 games, opponentMod is 5 and the change is cut
				// to 2/6, one third.
				teamBaseRatingChange *= 2.0 / (opponentMod + 1.0);
				foreach(PlayerRatingChangeState player in team.Players)
				{
					if(player.Result == WinLossDraw.Abort) continue;
					// Runs from 5 at 0 games down to 1 at 20 or more; 10 games gives (20-10)/5+1 =
					// 3.
					double changeMod = ((20.0 - Math.Min(20, player.TotalGames)) / 5.0) + 1.0;
					player.RatingChange = teamBaseRatingChange * changeMod;
				}
			}
			// Results follow the input array order; aborted players keep whatever RatingChange
			// they already held.
			int i = 0;
			double[] changes = new double[players.Length];
			foreach(PlayerRatingChangeState player in players)
			{
				changes[i] = player.RatingChange;
				++i;
			}
			return changes;
		}
		/// <summary>
		/// Ratings at or below 1200 get 32. At 1600, x is 1, giving 12+20·e^-0.5 ≈ 24.1, and K
		/// falls toward 12 as the rating rises.
		/// </summary>
		private static double GetKFactor(double rating)
		{
			double x = Math.Max(rating - 1200.0, 0.0) / 400.0;
			return 12.0 + 20.0 * Math.Exp(-0.5 * Math.Pow(x, 2.0));
		}
		/// <summary>
		/// Each opponent adds a factor running linearly from 0.05 at a 400-point deficit through
		/// 0.5 when equal to 0.95 at a 400-point lead, with differences clamped to ±400. The
		/// product is rescaled so that n equal opponents give 1/(n+1): one equal opponent gives 0.5
		/// and three give 0.25.
		/// </summary>
		private static double GetExpectedRatio(double rating, IEnumerable<double> opponentRatings)
		{
			double sum = 1.0;
			int countOpponents = 0;
			foreach(double opp in opponentRatings)
			{
				double diff = rating - opp;
				double diffClamped = Math.Min(Math.Max(diff, -400.0), 400.0);
				sum *= (0.05 + (diffClamped + 400.0) * 0.00225 / 2.0);
				countOpponents++;
			}
			double scale = (1.0 / (countOpponents + 1.0)) / Math.Pow(0.5, countOpponents);
			return sum * scale;
		}
		/// <summary>
		/// Teams keep the order in which their id first appears among the players.
		/// </summary>
		public static List<Team> GetTeams(PlayerRatingChangeState[] players)
		{
			List<Team> teams = new List<Team>();
			foreach(PlayerRatingChangeState p in players)
			{
				Team team = null;
				foreach(Team t in teams)
				{
					if(t.TeamId == p.Team) { team = t; break; }
				}
				if(team == null)
				{
					team = new Team { TeamId = p.Team };
					teams.Add(team);
				}
				team.Players.Add(p);
			}
			
			List<Team> aborted = new List<Team>();
			foreach(Team t in teams)
			{
				foreach(PlayerRatingChangeState p in t.Players)
				{
					if(p.Result == WinLossDraw.Abort)
					{
						aborted.Add(t);
					}
				}
			}
			
			foreach(Team t in aborted)
			{
				teams.Remove(t);
			}
			
			return teams;
		}
		public class Team
		{
			public int TeamId {get;set;}
			public List<PlayerRatingChangeState> Players { get { return players; } }
			
			
			/// <summary>
			/// The first player in list order with Win, Draw or Abort decides, so [Loss, Win]
			/// yields Win; a team of only losses yields Loss.
			/// </summary>
			public WinLossDraw Result
			{
				get
				{
					WinLossDraw teamResult = WinLossDraw.Loss;
					foreach(PlayerRatingChangeState p in Players)
					{
						if(p.Result == WinLossDraw.Win)
						{
							teamResult = WinLossDraw.Win;
							break;
						}else
						if(p.Result == WinLossDraw.Draw)
						{
							teamResult = WinLossDraw.Draw;
							break;
						}else
						if(p.Result == WinLossDraw.Abort)
						{
							teamResult = WinLossDraw.Abort;
							break;
						}
					}
					return teamResult;
				}
			}
			public double AverageRating
			{
				get
				{
					double rating = 0.0;
					foreach(PlayerRatingChangeState p in Players)
					{
						rating += p.Rating;
					}
					return rating / Players.Count;
				}
			}
			/// <summary>
			/// Capped at 20, the point beyond which experience no longer changes ModFactor.
			/// </summary>
			public int MinimumGames
			{
				get
				{
					int minGames = 20;
					foreach(PlayerRatingChangeState p in Players)
					{
						minGames = Math.Min(minGames, p.TotalGames);
					}
					return minGames;
				}
			}
			/// <summary>
			/// From 5 when a member has 0 games down to 1 when every member has 20 or more.
			/// </summary>
			public double ModFactor
			{
				get { return ((20.0 - Math.Min(20, MinimumGames)) / 5.0) + 1.0; }
			}
			
			public double GetRatingChange(IEnumerable<Team> teams)
			{
				return GetRatingChange(AverageRating, GetOpponentRatings(teams), Result);
			}
			
			/// <summary>
			/// A draw scores 0.5 minus the expected ratio. Against one equal opponent, a win gives
			/// +0.5K, a loss −0.5K and a draw 0.
			/// </summary>
			private double GetRatingChange(double rating, IEnumerable<double> opponentRatings, WinLossDraw result)
			{
				double kFactor = GetKFactor(rating);
				double expectedRatio = GetExpectedRatio(rating, opponentRatings);
				
				double x;
				if(result == WinLossDraw.Win) x = 1.0 - expectedRatio;
				else if(result == WinLossDraw.Loss) x = -expectedRatio;
				else x = ((1.0 - expectedRatio) + (-expectedRatio)) / 2.0;
				return x * kFactor;
			}
			/// <summary>
			/// Averages the ModFactor of every other team.
			/// </summary>
			public double GetAverageOpponentMod(IEnumerable<Team> teams)
			{
				double mod = 0.0;
				int count = 0;
				foreach(Team team in teams)
				{
					if(team.TeamId == TeamId) continue;
					++count;
					mod += team.ModFactor;
				}
				return mod / count;
			}
			/// <summary>
			/// Gives 0 when there is no other team, since the running maximum starts there.
			/// </summary>
			private double GetHighestOpponentRating(IEnumerable<Team> teams)
			{
				double rating = 0.0;
				foreach(Team team in teams)
				{
					if(team.TeamId == TeamId) continue;
					rating = Math.Max(rating, team.AverageRating);
				}
				return rating;
			}
			private double GetAverageOpponentRating(IEnumerable<Team> teams)
			{
				double rating = 0.0;
				int count = 0;
				foreach(Team team in teams)
				{
					if(team.TeamId == TeamId) continue;
					rating += team.AverageRating;
					count++;
				}
				return rating / count;
			}
			/// <summary>
			/// Yields each other team's average rating lazily, in the order the teams are listed.
			/// </summary>
			private IEnumerable<double> GetOpponentRatings(IEnumerable<Team> teams)
			{
				foreach(Team team in teams)
				{
					if(team.TeamId == TeamId) continue;
					yield return team.AverageRating;
				}
			}
			private List<PlayerRatingChangeState> players = new List<PlayerRatingChangeState>();
		}
	}
}
