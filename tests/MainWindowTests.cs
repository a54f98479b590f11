/*
 * Drives logged-in clients through the main window by way of the Harness helpers: the player list
 * as users connect and leave, public chat, whispers and ignores, and the admin commands that set a
 * welcome text, broadcast, mute and ban. Each client lives in a using block, and leaving the block
 * disconnects that user, as the first test asserts. Checks that something arrives go through
 * Harness.Pump. Checks that something never arrives follow a fixed Harness.Wait.
 */
using System.Linq;
using Tempest.Client;
using Tempest.Messages;
using Xunit;

namespace Tempest.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void PlayersAreListedWithRecordsAndComeAndGo()
        {
            using (Client.Client alice = Harness.Login("alice"))
            {
                // Each handler keeps only the latest name, so the asserts check that carol's
                // arrival and her departure were each reported to alice.
                string connected = null, disconnected = null;
                alice.PlayerConnected += p => connected = p.Name;
                alice.PlayerDisconnected += p => disconnected = p.Name;
                using (Client.Client carol = Harness.Login("carol"))
                {
                    // The check passes once Harness.Pump reports that alice's list holds carol.
                    Assert.True(Harness.Pump(() => Harness.Player(alice, "carol") != null));
                    Assert.Equal("carol", connected);
                    Client.Record record = Harness.Player(alice, "carol").GetRecord(GameType.Standard);
                    // carol's Standard record is expected to come with her player entry: rating
                    // 1850 over 45 games.
                    Assert.Equal(1850, record.Rating);
                    Assert.Equal(45, record.TotalGames);
                    Assert.NotNull(Harness.Player(carol, "alice"));
                    // The combo box index is set straight from the enum value, so the box items
                    // must follow the GameType order for the display mode to match.
                    Harness.Find<System.Windows.Forms.ComboBox>(alice).SelectedIndex = (int)GameType.Crazyhouse;
                    Assert.Equal(GameType.Crazyhouse, Harness.Players(alice).GameTypeDisplay);
                }
                // Leaving carol's using block disposes her client, and alice must then see her
                // gone.
                Assert.True(Harness.Pump(() => Harness.Player(alice, "carol") == null));
                Assert.Equal("carol", disconnected);
            }
        }

        [Fact]
        public void ChatReachesEveryoneWhispersOneAndIgnoredPlayersAreHidden()
        {
            using (Client.Client alice = Harness.Login("alice"))
            using (Client.Client bob = Harness.Login("bob"))
            using (Client.Client carol = Harness.Login("carol"))
            {
                Harness.Type(alice, "hello all");
                // A plain line reaches every other client as "name: text".
                Assert.True(Harness.Pump(() => Harness.Chat(bob).Contains("alice: hello all") && Harness.Chat(carol).Contains("alice: hello all")));
                Harness.Type(alice, "/w bob psst");
                // A whisper is shown to its recipient as "<sender whispers> text".
                Assert.True(Harness.Pump(() => Harness.Chat(bob).Contains("<alice whispers> psst")));
                Harness.Type(bob, "/ignore alice");
                Assert.True(Harness.Player(bob, "alice").IsIgnored);
                Harness.Type(alice, "second line");
                Assert.True(Harness.Pump(() => Harness.Chat(carol).Contains("alice: second line")));
                // The absence of a line cannot be awaited, so a fixed pause gives a wrongly
                // delivered message time to show before the DoesNotContain checks.
                Harness.Wait(200);
                Assert.DoesNotContain("second line", Harness.Chat(bob));
                Assert.DoesNotContain("psst", Harness.Chat(carol));
                // These errors are checked at once, with no Pump.
                Harness.Type(bob, "/w");
                Assert.Contains("You must enter a private message recipient.", Harness.Chat(bob));
                // bob is not an admin, so /bc is reported as an unknown command.
                Harness.Type(bob, "/bc hi");
                Assert.Contains("Command not recognized.", Harness.Chat(bob));
            }
        }

        [Fact]
        public void AdminSetsWelcomeBroadcastsMutesAndBans()
        {
            using (Client.Client admin = Harness.Login("admin"))
            using (Client.Client alice = Harness.Login("alice"))
            {
                // The welcome text is checked later on dave, who logs in only after it was set.
                Harness.Type(admin, "/welcome Be kind");
                Harness.Type(admin, "/bc Server restarts soon");
                Assert.True(Harness.Pump(() => Harness.Chat(alice).Contains("Server restarts soon")));
                Harness.Type(admin, "/mute alice");
                // Pause so the mute is in effect before alice types.
                Harness.Wait(200);
                Harness.Type(alice, "muted words");
                Assert.True(Harness.Pump(() => Harness.Chat(alice).Contains("You are muted.")));
                // A muted player's line is answered with "You are muted." and never reaches the
                // admin.
                Assert.DoesNotContain("muted words", Harness.Chat(admin));
                Harness.Type(admin, "/unmute alice");
                using (Client.Client dave = Harness.Login("dave"))
                {
                    Assert.Contains("Be kind", Harness.Chat(dave));
                    bool severed = false;
                    dave.ConnectionSevered += () => severed = true;
                    // A ban cuts dave's live connection, which raises ConnectionSevered.
                    Harness.Type(admin, "/ban dave");
                    Assert.True(Harness.Pump(() => severed));
                }
                ConnectionStatusEnum? status;
                // While banned, a login with the same name reports BadPassword rather than
                // Success.
                using (Harness.Login("dave", "dave", out status))
                    Assert.Equal(ConnectionStatusEnum.BadPassword, status);
                Harness.Type(admin, "/unban dave");
                // Pause so the unban is in effect before the next login.
                Harness.Wait(200);
                using (Harness.Login("dave", "dave", out status))
                    Assert.Equal(ConnectionStatusEnum.Success, status);
            }
        }
    }
}
