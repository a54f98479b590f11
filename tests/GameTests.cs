/*
 * Drives whole games through the real client windows against the local server and checks that each
 * seated or watching client sees the same result. StartGame seats the players and starts the game,
 * Move clicks two squares, and At reads a square after running the board's update. Every test logs
 * its clients in first, so Harness starts the server on the first login, and each test disposes
 * its clients so that later tests can log the same names in again. Harness.Pump waits for a
 * condition while the UI thread keeps running.
 */
using System.Linq;
using Tempest.Client;
using Tempest.Messages;
using Xunit;

namespace Tempest.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Seats the clients in order at a new table of the mode and starts the game.
        /// </summary>
        private static void StartGame(GameType type, bool rated, params Client.Client[] players)
        {
            // The first client opens the table, and its board supplies the lobby id that the other
            // clients join by.
            Harness.NewTable(players[0], type, rated);
            int id = Harness.GameBoard(players[0]).LobbyId;
            // The seat index is the client's position in the argument list, so players[0] always
            // takes seat 0.
            for (int seat = 0; seat < players.Length; seat++)
            {
                // Seat 0 already owns the table it just created, so only the later clients join
                // it.
                if (seat > 0)
                    Harness.Join(players[seat], id);
                Harness.Sit(players[seat], seat);
            }
            // Each client must click Start Game itself. The button is enabled only once the
            // client's view allows it, so the loop waits for that before clicking.
            foreach (Client.Client player in players)
            {
                Harness.Pump(() => Harness.Button(Harness.Board(player), "Start Game").Enabled);
                Harness.Button(Harness.Board(player), "Start Game").PerformClick();
            }
            // The pump waits up to its 5000 ms default, and the test fails unless every client's
            // board has become active.
            Assert.True(Harness.Pump(() => players.All(p => Harness.GameBoard(p).IsActive)));
        }

        /// <summary>
        /// The first click selects the piece and the second names the target square, as a user does
        /// with the mouse.
        /// </summary>
        private static void Move(Client.Client client, int fromX, int fromY, int toX, int toY)
        {
            BoardControl control = Harness.Board(client);
            Harness.ClickSquare(control, fromX, fromY);
            Harness.ClickSquare(control, toX, toY);
        }

        /// <summary>
        /// The piece on a square once the board has run its update, as the idle loop runs it.
        /// </summary>
        private static Piece At(Client.Client client, int x, int y)
        {
            // Running Update first means GetPiece reflects any moves that have been received but
            // not yet applied by the idle loop.
            Harness.GameBoard(client).Update();
            return Harness.GameBoard(client).GetPiece(x, y);
        }

        [Theory]
        [InlineData(GameType.Standard, 4, 1, 4, 3)]
        [InlineData(GameType.StandardFourWay, 4, 1, 4, 3)]
        [InlineData(GameType.Crazyhouse, 4, 1, 4, 3)]
        [InlineData(GameType.FourPlayerStandard, 4, 1, 4, 3)]
        [InlineData(GameType.FourPlayerCrazyhouse, 4, 1, 4, 3)]
        [InlineData(GameType.Bughouse, 4, 1, 4, 3)]
        public void EveryModeStartsAndMovesReachEveryClient(GameType type, int fromX, int fromY, int toX, int toY)
        {
            string[] names = { "alice", "bob", "carol", "dave" };
            // Takes as many names as a new lobby of the mode can seat. Two-seat modes get alice
            // and bob, and four-seat modes get all four names.
            Client.Client[] players = names.Take(new Lobby(0, type).MaxPlayers).Select(Harness.Login).ToArray();
            try
            {
                StartGame(type, false, players);
                // The piece is read from the second client's view before the move, so that view's
                // id can be matched after the move.
                Piece piece = At(players[1], fromX, fromY);
                Move(players[0], fromX, fromY, toX, toY);
                // Passes only when every client, including the one that moved, shows the same
                // piece id on the target square. The wait runs up to 15 seconds.
                Assert.True(Harness.Pump(() => players.All(p => At(p, toX, toY) != null && At(p, toX, toY).PieceId == piece.PieceId), 15000));
            }
            finally
            {
                // The clients are held in an array rather than using blocks, so they are disposed
                // here even when an assertion fails.
                foreach (Client.Client player in players)
                    player.Dispose();
            }
        }

        [Fact]
        public void CapturesPromotionAndAKingCapturedEndARatedGame()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            {
                // Reads alice's rating for this mode as bob's player list shows it, before the
                // rated game starts.
                double before = Harness.Player(bob, "alice").GetRecord(GameType.StandardFourWay).Rating;
                StartGame(GameType.StandardFourWay, true, alice, bob);
                Piece rook = At(bob, 0, 7);
                Move(alice, 0, 1, 0, 7);
                // The single move both captures bob's rook and promotes, because the same square
                // must show a queen on both clients while the rook object reports it is no longer
                // alive.
                Assert.True(Harness.Pump(() => !rook.IsAlive && At(bob, 0, 7) != null && At(bob, 0, 7).Type == PieceType.Queen
                    && At(alice, 0, 7).Type == PieceType.Queen, 5000));
                Harness.Wait(1100);
                // The promoted queen moves onto 4,7, and the assertions that follow expect this
                // capture to end the game on both clients.
                Move(alice, 0, 7, 4, 7);
                Assert.True(Harness.Pump(() => !Harness.GameBoard(bob).IsActive && !Harness.GameBoard(alice).IsActive, 5000));
                // Bob's board reads the result from its private winnerText field.
                Assert.Equal("alice wins!", Harness.Field(Harness.Board(bob), "winnerText"));
                Assert.True(Harness.Pump(() => Harness.Chat(bob).Contains("alice: Win, bob: Loss")));
                // Bob's view must show alice's rating rise above the value read before the game.
                Assert.True(Harness.Pump(() => Harness.Player(bob, "alice").GetRecord(GameType.StandardFourWay).Rating > before));
                Assert.True(Harness.Player(alice, "bob").GetRecord(GameType.StandardFourWay).Rating < before);
            }
        }

        [Fact]
        public void DropsObserversAndDraws()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            using (Client.Client carol = Harness.Login("carol"))
            {
                StartGame(GameType.Crazyhouse, false, alice, bob);
                // Calls the lobby's non-public ForceUpdate method through reflection before the
                // first move.
                Harness.Call(Harness.GameBoard(alice).Lobby, "ForceUpdate");
                Move(alice, 3, 0, 3, 6);
                // The third argument names the assertion, so a timeout reports which step failed.
                Assert.True(Harness.Pump(() => At(alice, 3, 6) != null && At(alice, 3, 6).Player == 0, 12000), "captured");
                // Carol joins without sitting, so she is an observer who must receive the game
                // already in progress.
                Harness.Join(carol, Harness.GameBoard(alice).LobbyId);
                Assert.True(Harness.Pump(() => Harness.Board(carol) != null && Harness.GameBoard(carol).IsActive), "active");
                // The observer's board has to show the queen that alice moved before carol joined.
                Assert.True(Harness.Pump(() => At(carol, 3, 6) != null && At(carol, 3, 6).Player == 0), "queen");
                // Takes the first entry of the white piece-stack buttons. The captured pawn goes
                // there, so its count must read 1 on alice's board and on carol's.
                Client.Interface.PieceStackButton pawns = ((Client.Interface.PieceStackButton[])Harness.Field(Harness.Board(alice), "whiteButtons"))[0];
                Assert.True(Harness.Pump(() => At(alice, 3, 6) != null && pawns.StackCount == 1));
                Assert.Equal(1, ((Client.Interface.PieceStackButton[])Harness.Field(Harness.Board(carol), "whiteButtons"))[0].StackCount);
                // Clicking the middle of the stack button in the control's pixel coordinates picks
                // up the pawn, and the square click drops it.
                Harness.ClickAt(Harness.Board(alice), pawns.X + pawns.Width / 2, pawns.Y + pawns.Height / 2);
                Harness.ClickSquare(Harness.Board(alice), 4, 4);
                // After the drop, the opponent must see a pawn on 4,4 and alice's stack count must
                // fall back to 0.
                Assert.True(Harness.Pump(() => At(bob, 4, 4) != null && At(bob, 4, 4).Type == PieceType.Pawn && pawns.StackCount == 0), "dropped");
                // A draw needs both seated players to offer it. Carol is not seated, so her board
                // only shows the result.
                Harness.Button(Harness.Board(alice), "Offer Draw").PerformClick();
                Harness.Button(Harness.Board(bob), "Offer Draw").PerformClick();
                Assert.True(Harness.Pump(() => !Harness.GameBoard(carol).IsActive));
                Assert.Equal("Draw", Harness.Field(Harness.Board(carol), "winnerText"));
            }
        }

        [Fact]
        public void ResignationAndLeavingEndTheGame()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            using (Client.Client carol = Harness.Login("carol"))
            using (Client.Client dave = Harness.Login("dave"))
            {
                StartGame(GameType.StandardFourWay, false, alice, bob);
                Harness.Button(Harness.Board(bob), "Resign").PerformClick();
                // Uses string.Equals on the literal because the field may still hold another
                // value, or null, while the pump is polling.
                Assert.True(Harness.Pump(() => "alice wins!".Equals(Harness.Field(Harness.Board(alice), "winnerText"))));
                Assert.True(Harness.Pump(() => Harness.Chat(alice).Contains("alice: Win, bob: Resign")));
                foreach (Client.Client player in new[] { alice, bob })
                {
                    // After a finished game both players have to press Start Game again before a
                    // second game begins.
                    Assert.True(Harness.Pump(() => Harness.Button(Harness.Board(player), "Start Game").Enabled));
                    Harness.Button(Harness.Board(player), "Start Game").PerformClick();
                }
                Assert.True(Harness.Pump(() => Harness.GameBoard(alice).IsActive));
                // Leaving mid-game ends it as aborted for both seats, and it removes the leaver's
                // board from his window.
                Harness.Button(Harness.Board(bob), "Leave Table").PerformClick();
                Assert.True(Harness.Pump(() => "Aborted".Equals(Harness.Field(Harness.Board(alice), "winnerText"))));
                Assert.True(Harness.Pump(() => Harness.Board(bob) == null));
                // No pump is needed here, because the earlier pump on the winner text already let
                // the chat line arrive.
                Assert.Contains("Game over. alice: Aborted, bob: Aborted", Harness.Chat(alice));
                // In a four-player game a seat that resigned is out, and the seats still in agree a draw.
                Harness.Button(Harness.Board(alice), "Leave Table").PerformClick();
                Assert.True(Harness.Pump(() => Harness.Board(alice) == null));
                // Both two-player tables are gone by now, so the four clients can open and fill a
                // new four-seat table.
                StartGame(GameType.FourPlayerStandard, false, alice, bob, carol, dave);
                Harness.Button(Harness.Board(dave), "Resign").PerformClick();
                // Takes the first piece that the mode's initial setup gives seat 3. When that
                // piece disappears from alice's board, dave's resignation has taken effect.
                BoardSetup.Piece davesPiece = BoardSetup.GetSetup(GameType.FourPlayerStandard).First(p => p.Player == 3);
                Assert.True(Harness.Pump(() => At(alice, davesPiece.X, davesPiece.Y) == null));
                foreach (Client.Client player in new[] { alice, bob, carol })
                    Harness.Button(Harness.Board(player), "Offer Draw").PerformClick();
                // The remaining three seats offer a draw, and the result line must show them as
                // Draw and dave as Resign.
                Assert.True(Harness.Pump(() => Harness.Chat(alice).Contains("alice: Draw, bob: Draw, carol: Draw, dave: Resign")));
            }
        }

        [Fact]
        public void ServerRefusesMovesThatAreNotAllowed()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            using (Client.Client carol = Harness.Login("carol"))
            using (Client.Client dave = Harness.Login("dave"))
            {
                StartGame(GameType.Bughouse, false, alice, bob, carol, dave);
                Board board = Harness.GameBoard(bob);
                int lobbyId = board.LobbyId;
                // Sends move requests straight from alice's client through its non-public Send
                // method, without passing through the board's own click handling.
                System.Action<int, int, int> request = (piece, x, y) =>
                    Harness.Call(alice, "Send", new PieceMoveRequest { LobbyId = lobbyId, PieceId = piece, TargetX = x, TargetY = y });
                // Both ids come from bob's view. The piece at 0,6 is bob's pawn, and the one at
                // 1,1 is alice's.
                int bobsPawn = At(bob, 0, 6).PieceId, alicesPawn = At(bob, 1, 1).PieceId;
                // Alice asks to move a pawn that is not hers, and the last assertions expect it to
                // stay on 0,6.
                request(bobsPawn, 0, 4);
                request(alicesPawn, 9, 3);
                request(alicesPawn, 1, 12);
                // This is the only request that the test expects to be carried out.
                request(alicesPawn, 1, 2);
                request(alicesPawn, 1, 3);
                Assert.True(Harness.Pump(() => At(bob, 1, 2) != null && At(bob, 1, 2).PieceId == alicesPawn, 5000));
                // An absence cannot be pumped for, so a fixed wait gives the server time to act on
                // the refused requests before they are checked.
                Harness.Wait(500);
                Assert.Equal(bobsPawn, At(bob, 0, 6).PieceId);
                // The second step sent right after the first must not have been applied, so
                // nothing stands on 1,3.
                Assert.Null(At(bob, 1, 3));
                Assert.Null(At(bob, 9, 3));
            }
        }
    }
}
