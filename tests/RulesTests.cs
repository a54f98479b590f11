/*
 * Exercises the client's game logic without a server: rating maths, board moves and predicted
 * captures, starting setups, lobby seating and hosting, player list sorting and colours, chat
 * command parsing, board-control geometry and winner text, and crazyhouse reserve stacks with
 * their dock layout. Boards are built straight from a Lobby. Game time passes through real pauses
 * with Harness.Wait, and each pause is followed by board.Update. Some members of controls are
 * reached by name through Harness.Call and Harness.Field, so renaming them breaks these tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Tempest.Client;
using Tempest.Messages;
using Xunit;

namespace Tempest.Tests
{
    public class RulesTests
    {
        [Fact]
        public void RatedGameRaisesTheWinnerAndLowersTheLoser()
        {
            // Resign and Timeout both count as losses for ratings, and only Draw maps to Draw.
            Assert.Equal(Ratings.WinLossDraw.Win, Ratings.GetWinLossDraw(PlayerResult.Win));
            Assert.Equal(Ratings.WinLossDraw.Loss, Ratings.GetWinLossDraw(PlayerResult.Loss));
            Assert.Equal(Ratings.WinLossDraw.Loss, Ratings.GetWinLossDraw(PlayerResult.Resign));
            Assert.Equal(Ratings.WinLossDraw.Loss, Ratings.GetWinLossDraw(PlayerResult.Timeout));
            Assert.Equal(Ratings.WinLossDraw.Draw, Ratings.GetWinLossDraw(PlayerResult.Draw));
            // Equal ratings and equal game counts on opposite teams: the winner's change must be
            // positive and the loser's negative.
            double[] changes = Ratings.ComputeRatingChanges(new[]
            {
                new Ratings.PlayerRatingChangeState { Rating = 1500, Team = 0, TotalGames = 30, Result = Ratings.GetWinLossDraw(PlayerResult.Win) },
                new Ratings.PlayerRatingChangeState { Rating = 1500, Team = 1, TotalGames = 30, Result = Ratings.GetWinLossDraw(PlayerResult.Loss) }
            });
            Assert.True(changes[0] > 0);
            Assert.True(changes[1] < 0);
        }

        [Fact]
        public void RatingChangesFollowOpponentsGamesAndAborts()
        {
            Ratings.PlayerRatingChangeState[] players =
            {
                new Ratings.PlayerRatingChangeState { Rating = 1500, Team = 0, TotalGames = 0, Result = Ratings.WinLossDraw.Win },
                new Ratings.PlayerRatingChangeState { Rating = 1500, Team = 1, TotalGames = 30, Result = Ratings.WinLossDraw.Loss }
            };
            // The assert below multiplies the ratio of the two changes by 2/(5+1) = 1/3, so to
            // three decimals it holds only when changes[0] / -changes[1] is 15, since 15 × 1/3 =
            // 5.
            double[] changes = Ratings.ComputeRatingChanges(players);
            // A new player's change is five times an established one's.
            Assert.Equal(5.0, changes[0] / -changes[1] * (2.0 / (5.0 + 1.0)), 3);
            // Marking just one player as Abort makes every change zero, which matches a fresh
            // double[2] whose elements are 0.0.
            players[1].Result = Ratings.WinLossDraw.Abort;
            Assert.Equal(new double[2], Ratings.ComputeRatingChanges(players));
            Ratings.PlayerRatingChangeState[] draw =
            {
                new Ratings.PlayerRatingChangeState { Rating = 1600, Team = 0, TotalGames = 30, Result = Ratings.WinLossDraw.Draw },
                new Ratings.PlayerRatingChangeState { Rating = 1400, Team = 1, TotalGames = 30, Result = Ratings.WinLossDraw.Draw }
            };
            // In a draw the 1600 player loses rating and the 1400 player gains it.
            changes = Ratings.ComputeRatingChanges(draw);
            Assert.True(changes[0] < 0 && changes[1] > 0);
        }

        /// <summary>
        /// Builds a fresh two-player 8x8 board for the given mode with MillisecondsForWait at 1000
        /// and the starting pieces placed; the game does not start until a test calls Start.
        /// </summary>
        private static Board NewBoard(GameType type)
        {
            Lobby lobby = new Lobby(1, type) { MillisecondsForWait = 1000 };
            Board board = new Board(lobby, 8, 8, 2);
            board.Initialize();
            board.InitializePieces();
            return board;
        }

        [Fact]
        public void RevokedCaptureKeepsAPromotedQueen()
        {
            Board board = NewBoard(GameType.Standard);
            // The pawn at (0,1) becomes a queen in both Type and PromotedType, as a promotion
            // would leave it.
            Piece pawn = board.GetPiece(0, 1);
            pawn.Type = PieceType.Queen;
            pawn.PromotedType = PieceType.Queen;
            board.Start(0);
            // A capture predicted for time 1 is already due after the 20 ms pause, so Update
            // applies it and the piece dies.
            board.UpdatePiece(new PieceInDanger { PieceId = pawn.PieceId, AttackerPieceId = 8, CaptureTime = 1 });
            Harness.Wait(20);
            board.Update();
            Assert.False(pawn.IsAlive);
            // A second PieceInDanger for the same piece and attacker, with a far later
            // CaptureTime, revokes the applied capture: the piece is alive again and keeps its
            // promoted Queen type.
            board.UpdatePiece(new PieceInDanger { PieceId = pawn.PieceId, AttackerPieceId = 8, CaptureTime = 100000 });
            Assert.True(pawn.IsAlive);
            Assert.Equal(PieceType.Queen, pawn.Type);
        }

        [Fact]
        public void RevokedCapturesRestoreOwnerAndTypeInEveryReserveMode()
        {
            // Each reserve mode gets its own lobby, board size and control: Crazyhouse is 8x8 for
            // 2 seats, Bughouse 16x8 for 4, and FourPlayerCrazyhouse 12x12 for 4.
            foreach (GameType type in new[] { GameType.Crazyhouse, GameType.FourPlayerCrazyhouse, GameType.Bughouse })
            {
                Lobby lobby = new Lobby(1, type) { MillisecondsForWait = 1000 };
                Player me = new Player(1, "ann", false);
                // ann sits at seat 0, so the control is built for player 0's side.
                lobby.AddPlayer(me);
                lobby.PlayerSat(me, 0);
                Board board = type == GameType.Crazyhouse ? new Board(lobby, 8, 8, 2) : type == GameType.Bughouse ? new Board(lobby, 16, 8, 4) : new Board(lobby, 12, 12, 4);
                BoardControl control = type == GameType.Crazyhouse ? new CrazyhouseBoardControl(board, me)
                    : type == GameType.Bughouse ? (BoardControl)new BughouseBoardControl(board, me) : new FourWayCrazyhouseBoardControl(board, me);
                Piece queen, attacker;
                using (control)
                {
                    control.OnGameStarted(new GameStarted { StartTime = 0 });
                    // A promoted queen is taken before its capture was predicted and comes back as a pawn.
                    queen = board.Pieces.First(p => p.Player == 0 && p.Type == PieceType.Pawn);
                    queen.Type = queen.PromotedType = PieceType.Queen;
                    // A confirmed capture by a player 1 piece, then a placement for player 1 as a
                    // Pawn at (5,4), leaves the piece owned by player 1 with type Pawn while
                    // PromotedType is still Queen.
                    board.UpdatePiece(new PieceCaptured { PieceId = queen.PieceId, AttackerPieceId = board.Pieces.First(p => p.Player == 1).PieceId });
                    board.UpdatePiece(new PiecePlaced { PieceId = queen.PieceId, Player = 1, Type = PieceType.Pawn, X = 5, Y = 4 });
                    attacker = board.Pieces.First(p => p.Player == 0 && p.Type == PieceType.Rook);
                    // The predict-then-revoke cycle runs twice. Each time the revoked piece must
                    // come back as player 1's pawn, not as player 0's piece and not as a queen.
                    for (int revoke = 0; revoke < 2; revoke++)
                    {
                        board.UpdatePiece(new PieceInDanger { PieceId = queen.PieceId, AttackerPieceId = attacker.PieceId, CaptureTime = 1 });
                        Harness.Wait(20);
                        board.Update();
                        Assert.False(queen.IsAlive);
                        // The second prediction is revoked after its attacker has left the board.
                        if (revoke == 1)
                            board.UpdatePiece(new PieceStatus { PieceId = attacker.PieceId, X = attacker.X, Y = attacker.Y });
                        board.UpdatePiece(new PieceInDanger { PieceId = queen.PieceId, AttackerPieceId = attacker.PieceId, CaptureTime = 100000 });
                        Assert.True(queen.IsAlive);
                        Assert.Equal(new object[] { 1, PieceType.Pawn }, new object[] { queen.Player, queen.Type });
                    }
                }
                // A control closed while its game runs no longer updates the board when idle.
                attacker = board.Pieces.First(p => p.Player == 1 && p.Type == PieceType.Rook);
                board.UpdatePiece(new PieceInDanger { PieceId = attacker.PieceId, AttackerPieceId = queen.PieceId, CaptureTime = 1 });
                System.Windows.Forms.Application.RaiseIdle(System.EventArgs.Empty);
                Assert.True(attacker.IsAlive);
            }
        }

        [Fact]
        public void BoardMovesCapturesPlacementsAndRemovedPlayers()
        {
            Board board = NewBoard(GameType.Standard);
            List<Piece> finished = new List<Piece>(), confirmed = new List<Piece>(), placed = new List<Piece>();
            board.MoveFinished += finished.Add;
            board.CaptureConfirmed += confirmed.Add;
            board.PiecePlaced += placed.Add;
            board.Start(0);
            Piece pawn = board.GetPiece(0, 1);
            // Starting a move empties the source square at once, before any Update.
            board.UpdatePiece(new PieceMoved { PieceId = pawn.PieceId, TargetX = 0, TargetY = 3, MoveStartingTime = 0, MoveDuration = 10 });
            Assert.Null(board.GetPiece(0, 1));
            // The move lasts 10 ms from time 0, so after 30 ms an Update lands the pawn on (0,3)
            // and fires MoveFinished exactly once.
            Harness.Wait(30);
            board.Update();
            Assert.Same(pawn, board.GetPiece(0, 3));
            Assert.Equal(new[] { pawn }, finished);
            // MoveDelayStart equals MoveStartingTime + MoveDuration, which is 0 + 10.
            Assert.Equal(10, pawn.MoveDelayStart);
            Piece knight = board.GetPiece(1, 7);
            // A confirmed capture kills the knight from (1,7) at once and raises CaptureConfirmed
            // for it.
            board.UpdatePiece(new PieceCaptured { PieceId = knight.PieceId, AttackerPieceId = pawn.PieceId });
            Assert.False(knight.IsAlive);
            Assert.Equal(new[] { knight }, confirmed);
            // Placing the captured knight for player 0 revives it on (4,4) with a 1500 ms move
            // delay.
            board.UpdatePiece(new PiecePlaced { PieceId = knight.PieceId, Player = 0, Type = PieceType.Knight, X = 4, Y = 4, PlaceTime = 0 });
            Assert.True(knight.IsAlive);
            Assert.Equal(1500, knight.MoveDelayDuration);
            Assert.Same(knight, board.GetPiece(4, 4));
            // Removing player 1 clears that player's pieces, such as the pawn on (0,6). GetPiece
            // also returns null, rather than throwing, for an off-board square such as (-1,0).
            board.RemovePlayer(1);
            Assert.Null(board.GetPiece(0, 6));
            Assert.Null(board.GetPiece(-1, 0));
        }

        [Fact]
        public void SetupAndSeatsFollowTheMode()
        {
            // The two-player setups, including StandardFourWay, hold 32 pieces, and the
            // four-player setups hold 64.
            Assert.Equal(32, BoardSetup.GetSetup(GameType.Standard).Count);
            Assert.Equal(32, BoardSetup.GetSetup(GameType.StandardFourWay).Count);
            Assert.Equal(32, BoardSetup.GetSetup(GameType.Crazyhouse).Count);
            Assert.Equal(64, BoardSetup.GetSetup(GameType.FourPlayerStandard).Count);
            Assert.Equal(64, BoardSetup.GetSetup(GameType.FourPlayerCrazyhouse).Count);
            List<BoardSetup.Piece> bughouse = BoardSetup.GetSetup(GameType.Bughouse);
            Assert.Equal(64, bughouse.Count);
            // Bughouse's highest X of 15 spreads its 64 pieces over 16 columns, the width of the
            // 16x8 board the reserve test builds for it.
            Assert.Equal(15, bughouse.Max(p => p.X));
            // MaxPlayers in the listed order: Standard 2, StandardFourWay 2, FourPlayerStandard 4,
            // Crazyhouse 2, FourPlayerCrazyhouse 4, Bughouse 4.
            Assert.Equal(new[] { 2, 2, 4, 2, 4, 4 }, new[] { GameType.Standard, GameType.StandardFourWay, GameType.FourPlayerStandard,
                GameType.Crazyhouse, GameType.FourPlayerCrazyhouse, GameType.Bughouse }.Select(t => new Lobby(1, t).MaxPlayers));
        }

        [Fact]
        public void LobbyKeepsSeatsObserversAndHost()
        {
            Lobby lobby = new Lobby(3, GameType.Standard);
            int abandoned = 0;
            lobby.LobbyAbandoned += l => abandoned++;
            Player alice = new Player(1, "alice", false), bob = new Player(2, "bob", false);
            lobby.AddPlayer(alice);
            lobby.AddPlayer(bob);
            // The player with id 1, alice, is made host.
            lobby.OnNewHost(1);
            lobby.PlayerSat(bob, 1);
            bob.IsReady = true;
            // Only seated players appear in Players, so alice, added but never seated, is listed
            // as an observer.
            Assert.Equal(new[] { bob }, lobby.Players);
            Assert.Equal(new[] { alice }, lobby.Observers);
            // Changing settings clears bob's ready flag and switches the game type.
            lobby.ChangeSettings(new LobbySettings { GameType = GameType.Crazyhouse, IsRated = true });
            Assert.False(bob.IsReady);
            Assert.Equal(GameType.Crazyhouse, lobby.GameType);
            // When the host leaves, bob, who remains, becomes host, and alice's Lobby is cleared.
            lobby.RemovePlayer(alice);
            Assert.True(bob.IsHost);
            Assert.Null(alice.Lobby);
            // The last player leaving raises LobbyAbandoned exactly once.
            lobby.RemovePlayer(bob);
            Assert.Equal(1, abandoned);
        }

        [Fact]
        public void PlayerListOrdersByNameOrRatingAndBandsRatings()
        {
            Player a = new Player(1, "ann", false), b = new Player(2, "ben", false), c = new Player(3, "cid", false);
            a.SetRecord(new PlayerRecord { GameType = GameType.Standard, Wins = 20, Rating = 1300 });
            b.SetRecord(new PlayerRecord { GameType = GameType.Standard, Wins = 5, Rating = 1900 });
            c.SetRecord(new PlayerRecord { GameType = GameType.Standard, Wins = 30, Rating = 1700 });
            // A second Standard record for c replaces the first: TotalGames is 31, not 30 + 31.
            c.SetRecord(new PlayerRecord { GameType = GameType.Standard, Wins = 31, Rating = 1750 });
            Assert.Equal(31, c.GetRecord(GameType.Standard).TotalGames);
            // A mode with no record yields a default rating of 1500.
            Assert.Equal(1500, b.GetRecord(GameType.Bughouse).Rating);
            List<Player> players = new List<Player> { b, a, c };
            // The expected order c (1750), a (1300), b (1900) is not by rating alone: b has 5
            // games against 20 and 31, and is placed last.
            players.Sort(new PlayerRatingComparer(null, GameType.Standard));
            Assert.Equal(new[] { c, a, b }, players);
            Lobby lobby = new Lobby(1, GameType.Standard);
            lobby.AddPlayer(c);
            // Given a lobby, c, the only one in it, comes first, then a and b by name. Given null,
            // the order is plain alphabetical.
            players.Sort(new PlayerNameComparer(lobby));
            Assert.Equal(new[] { c, a, b }, players);
            players.Sort(new PlayerNameComparer(null));
            Assert.Equal(new[] { a, b, c }, players);
            // Ratings map to brush colours in bands: 1199 is white, 1550 orange and 2000 black.
            Assert.Equal(Color.White, ((SolidBrush)PlayerListBox.GetPlayerRatingBrush(1199)).Color);
            Assert.Equal(Color.Orange, ((SolidBrush)PlayerListBox.GetPlayerRatingBrush(1550)).Color);
            Assert.Equal(Color.Black, ((SolidBrush)PlayerListBox.GetPlayerRatingBrush(2000)).Color);
        }

        [Fact]
        public void ChatCommandsAreParsedAndMistakesReported()
        {
            // Each line in the loops raises exactly one event, so the expected list matches the
            // inputs one to one and in order.
            ChatSendBox box = new ChatSendBox();
            List<string> said = new List<string>();
            box.Message += m => said.Add("say " + m);
            box.PrivateMessage += (to, m) => said.Add("pm " + to + " " + m);
            box.Ignore += m => said.Add("ignore " + m);
            box.Broadcast += m => said.Add("bc " + m);
            box.Ban += m => said.Add("ban " + m);
            box.Unmute += m => said.Add("unmute " + m);
            box.CommandError += m => said.Add("error " + m);
            // "/w bob" has a recipient but no text and reports a missing message. "/msg" is
            // accepted like "/w". "/bc" is not recognized until Admin is set.
            foreach (string line in new[] { "hi all", "/msg bob hello there", "/w bob", "/w", "/ignore", "/ignore dave", "/bc news", "/nope" })
            {
                box.Text = line;
                box.ProcessMessage();
            }
            box.Admin = true;
            // With Admin set, /bc is accepted and /ban needs a player name.
            foreach (string line in new[] { "/bc news", "/ban", "/ban dave", "/unmute dave" })
            {
                box.Text = line;
                box.ProcessMessage();
            }
            Assert.Equal(new[] { "say hi all", "pm bob hello there", "error You must enter a message.", "error You must enter a private message recipient.",
                "error You must enter a player to ignore.", "ignore dave", "error Command not recognized.", "error Command not recognized.",
                "bc news", "error You must enter a player name.", "ban dave", "unmute dave" }, said);
            // ProcessMessage leaves the box empty after the last line.
            Assert.Equal("", box.Text);
        }

        [Fact]
        public void BoardControlsMapSquaresTeamsAndWinners()
        {
            // Team configuration 1, with ann sitting at seat 2 of a four-player 12x12 board.
            Lobby lobby = new Lobby(1, GameType.FourPlayerStandard) { TeamConfiguration = 1 };
            Player me = new Player(1, "ann", false);
            lobby.AddPlayer(me);
            lobby.PlayerSat(me, 2);
            using (FourWayBoardControl control = new FourWayBoardControl(new Board(lobby, 12, 12, 4), me))
            {
                // TransformSquare is reached by name through Harness.Call. The same square (1, 2)
                // maps to (9, 10), (2, 1) or (1, 9) when the last argument is 2, 3 or 0.
                Assert.Equal(new Point(9, 10), Harness.Call(control, "TransformSquare", 1, 2, 2));
                Assert.Equal(new Point(2, 1), Harness.Call(control, "TransformSquare", 1, 2, 3));
                Assert.Equal(new Point(1, 9), Harness.Call(control, "TransformSquare", 1, 2, 0));
                Assert.Equal(2, control.NumTeams);
                // Configuration 1 pairs seats 0 and 2 against 1 and 3, and configuration 2 pairs 0
                // and 3 against 1 and 2.
                Assert.Equal(new[] { 0, 1, 0, 1 }, Enumerable.Range(0, 4).Select(s => control.GetTeam(s, 1)));
                Assert.Equal(new[] { 0, 1, 1, 0 }, Enumerable.Range(0, 4).Select(s => control.GetTeam(s, 2)));
                Assert.False((bool)Harness.Call(control, "IsSquareVisible", 0, 11));
                Player other = new Player(2, "bea", false);
                lobby.AddPlayer(other);
                // ann, id 1, appears with both Loss and Win, and the text still names her as a
                // winner after bea, in the order of the Win entries.
                control.OnGameStatus(new GameStatus { GameOver = true, Status = new List<PlayerStatus> {
                    new PlayerStatus { PlayerId = 2, Status = PlayerResult.Win }, new PlayerStatus { PlayerId = 1, Status = PlayerResult.Loss },
                    new PlayerStatus { PlayerId = 1, Status = PlayerResult.Win } } });
                Assert.Equal("bea and ann win!", Harness.Field(control, "winnerText"));
                // When every status is Aborted, the text is just "Aborted".
                control.OnGameStatus(new GameStatus { GameOver = true, Status = new List<PlayerStatus> {
                    new PlayerStatus { PlayerId = 2, Status = PlayerResult.Aborted }, new PlayerStatus { PlayerId = 1, Status = PlayerResult.Aborted } } });
                Assert.Equal("Aborted", Harness.Field(control, "winnerText"));
            }
        }

        [Fact]
        public void ReserveStacksFillFromPredictedCapturesAndDrainOnPlacement()
        {
            Lobby lobby = new Lobby(1, GameType.Crazyhouse) { MillisecondsForWait = 1000 };
            Player me = new Player(1, "ann", false);
            lobby.AddPlayer(me);
            lobby.PlayerSat(me, 0);
            Board board = new Board(lobby, 8, 8, 2);
            using (CrazyhouseBoardControl control = new CrazyhouseBoardControl(board, me))
            {
                control.OnGameStarted(new GameStarted { StartTime = 0 });
                // The pawn at (0,6) belongs to player 1. A predicted capture by the player 0 piece
                // on (0,1), due at time 1, is applied by Update after the pause.
                Piece pawn = board.GetPiece(0, 6);
                board.UpdatePiece(new PieceInDanger { PieceId = pawn.PieceId, AttackerPieceId = board.GetPiece(0, 1).PieceId, CaptureTime = 1 });
                Harness.Wait(20);
                board.Update();
                // The whiteButtons field is read by name. Going by the checks below, index 0 holds
                // pawns and index 3 rooks.
                Client.Interface.PieceStackButton[] white = (Client.Interface.PieceStackButton[])Harness.Field(control, "whiteButtons");
                Assert.Equal(1, white[0].StackCount);
                // The predicted capture hands the pawn to player 0, whose pawn stack rises to 1.
                Assert.Equal(0, pawn.Player);
                // PieceInHand sets a stack count directly, here two rooks for player 0.
                board.UpdatePiece(new PieceInHand { Player = 0, Type = PieceType.Rook, Count = 2 });
                Assert.Equal(2, white[3].StackCount);
                // Placing the reserved pawn drains player 0's pawn stack back to 0.
                board.UpdatePiece(new PiecePlaced { PieceId = pawn.PieceId, Player = 0, Type = PieceType.Pawn, X = 3, Y = 3 });
                Assert.Equal(0, white[0].StackCount);
                // The game is ended before the control is disposed.
                control.OnGameStatus(new GameStatus { GameOver = true, Status = new List<PlayerStatus>() });
            }
            Client.Interface.Dock dock = new Client.Interface.Dock(new System.Windows.Forms.Panel()) { X = 10, Y = 0, Width = 100, Height = 20, Layout = Client.Interface.DockLayout.RightToLeft };
            Client.Interface.PieceStackButton first = new Client.Interface.PieceStackButton(new GdiBitmap(new Bitmap(4, 4)), PieceType.Pawn) { Width = 20, Height = 10 };
            Client.Interface.PieceStackButton second = new Client.Interface.PieceStackButton(new GdiBitmap(new Bitmap(4, 4)), PieceType.Rook) { Width = 20, Height = 10 };
            dock.Add(first);
            dock.Add(second);
            dock.PerformLayout();
            // The second button sits right beside the first on its left (60 − 20 = 40), and both
            // are centred in the 20-high dock: (20 − 10) / 2 = 5.
            Assert.Equal(new[] { 60, 40, 5 }, new[] { first.X, second.X, first.Y });
            // The point (45, 7) lies inside the second button's span of 40–60 across and 5–15
            // down, so Get returns it.
            Assert.Same(second, dock.Get(45, 7));
        }
    }
}
