/*
 * Drives the login window and the client's login code against the local server and a local update
 * site, checking each message the user would see. Most tests first serve an update list that
 * matches the local one, so Connect passes the version check and reaches the server. Tests that
 * stop the server restart it before they end, because later tests expect one to be listening. The
 * saved-account tests write and delete a file under Program.AppDataPath.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Tempest.Client;
using Tempest.Messages;
using Xunit;

namespace Tempest.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// An update site whose list matches the local one, so Connect goes on to log in.
        /// </summary>
        private static IDisposable UpToDateSite()
        {
            // A fresh folder per call, named by a new GUID, keeps one test's site files apart from
            // another's.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Harness.WriteVersions(Path.Combine(folder, "version.xml"), "settings.xml", "1");
            // The local version file gets the same entry, so the two lists agree and no update is
            // needed.
            Harness.WriteVersions(Program.VersionFilePath, "settings.xml", "1");
            // Disposing the returned object empties the served site.
            return Harness.ServeSite(folder);
        }

        private static LoginForm Form(string name, string password)
        {
            LoginForm form = new LoginForm();
            form.Show();
            // Fields are found by control name anywhere in the form.
            form.Controls.Find("nameBox", true)[0].Text = name;
            ((TextBox)form.Controls.Find("passwordBox", true)[0]).UseSystemPasswordChar = true;
            form.Controls.Find("passwordBox", true)[0].Text = password;
            return form;
        }

        private static string Connect(LoginForm form)
        {
            // Returns the text of the message box that Connect shows, or null if none appears
            // within three seconds.
            return Harness.Message(() => Harness.Button(form, "Connect").PerformClick());
        }

        [Fact]
        public void GoodNameAndPasswordOpensTheMainWindow()
        {
            Harness.RestartServer();
            using (UpToDateSite())
            using (LoginForm form = Form("alice", "alice"))
            {
                Harness.Button(form, "Connect").PerformClick();
                // Enter while the connection is under way starts no second one.
                object connecting = Harness.Field(form, "client");
                // Calls the form's Return handler directly while the first connection is still
                // running, then checks that the form still holds the same client object.
                Harness.Call(form, "LoginForm_KeyDown", form, new KeyEventArgs(Keys.Return));
                Assert.Same(connecting, Harness.Field(form, "client"));
                // Passes once the form's client field holds a visible main window. The form itself
                // is hidden by then.
                Assert.True(Harness.Pump(() => Harness.Field(form, "client") is Client.Client client && client.Visible));
                Assert.False(form.Visible);
                // Closing the main window closes the login form, which ends the program.
                ((Client.Client)Harness.Field(form, "client")).Close();
                Assert.True(Harness.Pump(() => form.IsDisposed));
            }
        }

        [Fact]
        public void MissingNameOrPasswordIsRefusedBeforeConnecting()
        {
            using (UpToDateSite())
            {
                // Both refusals come before any connection is made, and the first check is for the
                // name.
                using (LoginForm form = Form("", "alice"))
                    Assert.Equal("Please enter a name.", Connect(form));
                using (LoginForm form = Form("alice", ""))
                    Assert.Equal("Please enter a password.", Connect(form));
            }
        }

        [Fact]
        public void RefusedLoginsShowTheirMessages()
        {
            Harness.RestartServer();
            using (UpToDateSite())
            using (Client.Client alice = Harness.Login("alice"))
            {
                // Alice is already logged in through Harness, so the same name is refused and the
                // last two forms meet the same server.
                using (LoginForm form = Form("alice", "wrong"))
                    Assert.Equal("Invalid name or password.", Connect(form));
                using (LoginForm form = Form("nobody", "nobody"))
                    Assert.Equal("Invalid name or password.", Connect(form));
                using (LoginForm form = Form("alice", "alice"))
                    Assert.Contains("is already connected", Connect(form));
                // No server reply gives WrongVersion here, so the form's private response handler
                // is called directly with that status.
                using (LoginForm form = Form("bob", "bob"))
                    Assert.Equal("Your version of Tempest is out of date. Please update Tempest from the auto-updater.",
                        Harness.Message(() => Harness.Call(form, "client_ConnectionResponse", ConnectionStatusEnum.WrongVersion)));
            }
        }

        [Fact]
        public void ServerRefusesAnotherNetworkVersion()
        {
            Harness.RestartServer();
            using (TcpClient connection = new TcpClient("127.0.0.1", Harness.Port))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Speaks to the server over a raw socket with BinaryFormatter, sending a network
                // version one lower than the client's.
                formatter.Serialize(connection.GetStream(), new ConnectionRequest { Name = "alice", NetworkVersion = Util.NETWORK_VERSION - 1 });
                Assert.Equal(ConnectionStatusEnum.WrongVersion, ((ConnectionResponse)formatter.Deserialize(connection.GetStream())).Status);
            }
        }

        [Fact]
        public void NoServerCannotConnect()
        {
            Harness.StopServer();
            using (UpToDateSite())
            using (LoginForm form = Form("alice", "alice"))
                Assert.Equal("Could not connect to the server.", Connect(form));
            // Restarts the server so the tests that follow find it running.
            Harness.RestartServer();
        }

        [Fact]
        public void SavedNameAndPasswordAreOfferedAtTheNextStart()
        {
            Harness.RestartServer();
            using (UpToDateSite())
            {
                using (LoginForm form = Form("bob", "bob"))
                {
                    ((CheckBox)form.Controls.Find("savePasswordBox", true)[0]).Checked = true;
                    Harness.Call(form, "LoginForm_KeyDown", form, new KeyEventArgs(Keys.Return));
                    Assert.True(Harness.Pump(() => !form.Visible));
                    Assert.True(File.Exists(Path.Combine(Program.AppDataPath, "account")));
                    ((Client.Client)Harness.Field(form, "client")).Dispose();
                }
                using (LoginForm form = new LoginForm())
                {
                    Assert.Equal("bob", form.Controls.Find("nameBox", true)[0].Text);
                    // A new form fills the name from the saved file and shows this fixed text in
                    // place of the stored password.
                    Assert.Equal("Password Saved", form.Controls.Find("passwordBox", true)[0].Text);
                    // The saved hash logs in again.
                    form.Show();
                    // Connect must log in using only the saved hash, because no password has been
                    // typed.
                    Harness.Button(form, "Connect").PerformClick();
                    Assert.True(Harness.Pump(() => !form.Visible));
                    ((Client.Client)Harness.Field(form, "client")).Dispose();
                }
                using (LoginForm form = new LoginForm())
                {
                    form.Show();
                    ((CheckBox)form.Controls.Find("savePasswordBox", true)[0]).Checked = false;
                    Harness.Button(form, "Quit").PerformClick();
                    Assert.True(form.IsDisposed || !form.Visible);
                }
                Assert.False(File.Exists(Path.Combine(Program.AppDataPath, "account")));
            }
        }

        [Fact]
        public void SavedNonAsciiNameIsReadBack()
        {
            using (LoginForm form = new LoginForm())
            {
                form.Controls.Find("nameBox", true)[0].Text = "Zoë";
                // Sets the private password hash by reflection, so the save can run without a
                // login.
                typeof(LoginForm).GetField("passwordHash", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(form, Util.GetHash(Util.GetBytes("zoë")));
                Harness.Call(form, "SaveNameAndPassword");
            }
            // A new form reads the file back, and the name must come back with its non-ASCII
            // letter unchanged.
            using (LoginForm form = new LoginForm())
                Assert.Equal("Zoë", form.Controls.Find("nameBox", true)[0].Text);
            // Deletes the saved account so later forms start empty.
            File.Delete(Path.Combine(Program.AppDataPath, "account"));
        }

        [Fact]
        public void LostServerReturnsToTheLoginForm()
        {
            Harness.RestartServer();
            using (UpToDateSite())
            using (LoginForm form = Form("carol", "carol"))
            {
                Harness.Button(form, "Connect").PerformClick();
                Assert.True(Harness.Pump(() => !form.Visible));
                // Stopping the server under a logged-in client must show this message box.
                Assert.Equal("Lost connection to the server.", Harness.Message(() => Harness.StopServer()));
                Assert.True(Harness.Pump(() => form.Visible));
            }
            Harness.RestartServer();
        }

        [Fact]
        public void CreateAccountHandsTheAccountPageToTheBrowser()
        {
            // tests/run puts the stand-in browser first on PATH; it logs each address beside itself.
            string log = Path.Combine(Environment.GetEnvironmentVariable("PATH").Split(':')[0], "opened.log");
            File.Delete(log);
            using (LoginForm form = Form("", ""))
            {
                Harness.Button(form, "Create Account").PerformClick();
                // The whole log must be exactly one account-page address followed by a newline, so
                // a second launch would fail the check.
                Assert.True(Harness.Pump(() => File.Exists(log) && File.ReadAllText(log) == "http://www.chessclub.example/CreateAccount.aspx\n"));
                Assert.True(form.Visible);
            }
        }

        [Fact]
        public void PasswordProofDependsOnSaltAndRandomBytes()
        {
            byte[] hash = Util.GetHash(Util.GetBytes("alice"));
            string proof = Util.BuildFinalPasswordHashString(new byte[] { 1 }, Util.BuildSaltedPasswordHash(new byte[] { 2 }, hash));
            // The proof is always 64 characters in this test.
            Assert.Equal(64, proof.Length);
            // Changing either the random bytes or the salt must change the proof.
            Assert.NotEqual(proof, Util.BuildFinalPasswordHashString(new byte[] { 3 }, Util.BuildSaltedPasswordHash(new byte[] { 2 }, hash)));
            Assert.NotEqual(proof, Util.BuildFinalPasswordHashString(new byte[] { 1 }, Util.BuildSaltedPasswordHash(new byte[] { 4 }, hash)));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, Util.FromHex(Util.ToHex(new byte[] { 0x0A, 0xFF })));
            // A trailing odd hex digit is dropped, so "0AF" decodes to the single byte 0x0A.
            Assert.Equal(new byte[] { 0x0A }, Util.FromHex("0AF"));
        }
    }
}
