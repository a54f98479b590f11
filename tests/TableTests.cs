/*
 * Runs two or three logged-in clients through table handling in the main window: creating,
 * joining, sitting, standing and leaving tables, changing settings as host, and private tables
 * with invitations, kicks and following a player. Each step is driven through buttons, dialogs or
 * handlers found by name through the Harness. Results that reach the other clients are awaited
 * with Harness.Pump. ListAction stands in for a player-list context menu: it points the menu's Tag
 * at the target player, then calls the named handler.
 */
using System.Linq;
using System.Windows.Forms;
using Tempest.Client;
using Tempest.Messages;
using Xunit;

namespace Tempest.Tests
{
    public class TableTests
    {
        private static void ListAction(Client.Client client, string item, string target)
        {
            // Tag is set before the handler is called because the target player is read from it.
            PlayerListBox list = Harness.Players(client);
            ((ContextMenuStrip)Harness.Field(list, "contextMenu")).Tag = Harness.Player(client, target);
            Harness.Call(list, item, list, System.EventArgs.Empty);
        }

        [Fact]
        public void TablesAreCreatedJoinedSeatedAndLeft()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            {
                bool notified = false;
                // notified records whether the latest player to join alice's table was bob.
                alice.PlayerJoinedMyLobby += p => notified = p.Name == "bob";
                Lobby created = null;
                bob.LobbyCreated += l => created = l;
                // NewTable returns a StandardBoardControl for the Standard mode, and the creator
                // becomes host.
                Assert.IsType<StandardBoardControl>(Harness.NewTable(alice, GameType.Standard));
                Lobby lobby = Harness.GameBoard(alice).Lobby;
                Assert.True(Harness.Player(alice, "alice").IsHost);
                // bob learns of the new table through LobbyCreated, which carries the same id.
                Assert.True(Harness.Pump(() => created != null && created.LobbyId == lobby.LobbyId));
                Harness.Join(bob, lobby.LobbyId);
                Assert.IsType<StandardBoardControl>(Harness.Board(bob));
                Assert.True(Harness.Pump(() => notified));
                Harness.Sit(alice, 0);
                Button seat = ((Button[])Harness.Field(Harness.Board(bob), "playerButtons"))[0];
                // bob's copy of the seat 0 button shows alice's name over "(white)".
                Assert.True(Harness.Pump(() => seat.Text == "alice\n(white)"));
                Harness.Sit(bob, 0);
                // Seat 0 is taken, so bob's attempt leaves him unseated at position -1.
                Assert.Equal(-1, Harness.Player(bob, "bob").Position);
                Harness.Sit(bob, 1);
                // The table's row is found by its id as key. Column 2 counts seated players over
                // seats: 2/2, then 1/2 after bob stands.
                ListViewItem row = Harness.Lobbies(bob).Items.Find(lobby.LobbyId.ToString(), false)[0];
                Assert.True(Harness.Pump(() => row.SubItems[2].Text == "2/2"));
                Harness.Button(Harness.Board(bob), "Stand Up").PerformClick();
                Assert.True(Harness.Pump(() => row.SubItems[2].Text == "1/2"));
                Harness.Button(Harness.Board(alice), "Leave Table").PerformClick();
                // When the host leaves, alice's board closes and bob becomes host.
                Assert.True(Harness.Pump(() => Harness.Board(alice) == null && Harness.Player(bob, "bob").IsHost));
                // The players at one's own table are listed first.
                Assert.Equal(new[] { "bob", "alice" }, Harness.Players(bob).Items.Cast<Player>().Select(p => p.Name));
                Harness.Button(Harness.Board(bob), "Leave Table").PerformClick();
                // Once its last player leaves, the table disappears from both clients' lists.
                Assert.True(Harness.Pump(() => Harness.Lobbies(alice).Items.Count == 0 && Harness.Lobbies(bob).Items.Count == 0));
            }
        }

        [Fact]
        public void HostChangesTheTableSettings()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            {
                Harness.NewTable(alice, GameType.Standard);
                Harness.Join(bob, Harness.GameBoard(alice).LobbyId);
                bool disabled = false;
                // The handler is registered before the click that opens the form. For bob, who is
                // not host, the mode box is disabled.
                Harness.OnDialog<NewGameForm>(form =>
                {
                    disabled = !form.Controls.Find("modeBox", true)[0].Enabled;
                    form.Close();
                });
                Harness.Button(Harness.Board(bob), "Settings").PerformClick();
                Assert.True(disabled);
                // The host's dialog is titled "Game Settings". Choosing Crazyhouse and pressing OK
                // switches both clients' boards.
                Harness.OnDialog<NewGameForm>(form =>
                {
                    Assert.Equal("Game Settings", form.Text);
                    ((ComboBox)form.Controls.Find("modeBox", true)[0]).SelectedIndex = (int)GameType.Crazyhouse;
                    Harness.Button(form, "OK").PerformClick();
                });
                Harness.Button(Harness.Board(alice), "Settings").PerformClick();
                Assert.True(Harness.Pump(() => Harness.Board(bob) is CrazyhouseBoardControl && Harness.Board(alice) is CrazyhouseBoardControl));
                // bob's copy of the lobby carries 800 ms per square after the change.
                Assert.Equal(800, Harness.GameBoard(bob).Lobby.MillisecondsPerSquare);
            }
        }

        [Fact]
        public void PrivateTablesNeedInvitationsAndHostsKick()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            using (Client.Client carol = Harness.Login("carol"))
            {
                Harness.NewTable(alice, GameType.Bughouse, isPrivate: true);
                int id = Harness.GameBoard(alice).LobbyId;
                Assert.IsType<BughouseBoardControl>(Harness.Board(alice));
                // A private table is still listed for other players, in gray.
                Assert.True(Harness.Pump(() => Harness.Lobbies(bob).Items.Find(id.ToString(), false).Length == 1));
                ListViewItem row = Harness.Lobbies(bob).Items.Find(id.ToString(), false)[0];
                Assert.Equal(System.Drawing.Color.Gray, row.ForeColor);
                row.Selected = true;
                Harness.Button(bob, "Join Table").PerformClick();
                // A join without an invitation is refused with a chat notice, and no board opens.
                Assert.True(Harness.Pump(() => Harness.Chat(bob).Contains("you need an invitation")));
                Assert.Null(Harness.Board(bob));
                ListAction(alice, "inviteItem_Click", "bob");
                // An invitation turns bob's row OrangeRed, and after that his join succeeds.
                Assert.True(Harness.Pump(() => Harness.Lobbies(bob).Items.Find(id.ToString(), false)[0].ForeColor == System.Drawing.Color.OrangeRed));
                Harness.Join(bob, id);
                // A kick closes bob's board.
                ListAction(alice, "kickItem_Click", "bob");
                Assert.True(Harness.Pump(() => Harness.Board(bob) == null));
                ListAction(alice, "inviteItem_Click", "carol");
                Harness.Pump(() => Harness.GameBoard(alice).Lobby.IsPrivate && Harness.Chat(carol).Contains("invited you"));
                // carol, once invited, follows alice through playerList_FollowPlayer, called by
                // name, and lands at the bughouse table.
                Harness.Call(carol, "playerList_FollowPlayer", Harness.Player(carol, "alice"));
                Assert.True(Harness.Pump(() => Harness.Board(carol) is BughouseBoardControl));
            }
        }
    }
}
