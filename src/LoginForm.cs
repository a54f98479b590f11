using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace Tempest.Client
{
    public partial class LoginForm : Form
    {
        /// <summary>
        /// Protect and Unprotect must be given the same entropy, so changing these bytes makes
        /// every saved account file unreadable.
        /// </summary>
        static byte[] entropy = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00 };
        static string appDataPath = Program.AppDataPath;
        static string accountFilePath = Path.Combine(appDataPath, "account");

        public delegate void DisconnectDelegate();
        public delegate void LoginResultDelegate(bool connected, Tempest.Messages.ConnectionStatusEnum status);

        private Client client;
        /// <summary>
        /// Hash read from the account file, null when nothing was loaded. passwordHash holds the
        /// hash used for the current login attempt.
        /// </summary>
        private byte[] savedPasswordHash;
        private byte[] passwordHash;

        public string UserName { get { return nameBox.Text; } }
        public string Server { get { return Settings.ServerHost; } }

        SHA256Managed hasher = new SHA256Managed();

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public LoginForm()
        {
            InitializeComponent();

            // Lets the form see Enter before the focused control does.
            KeyPreview = true;
            this.KeyDown += new KeyEventHandler(LoginForm_KeyDown);
            
            // This line is necessary to make sure the control has its
            // underlying window created before trying to add an event 
            // handler to it.
            IntPtr tmp = passwordBox.Handle;
            
            passwordBox.GotFocus += new EventHandler(passwordBox_GotFocus);
            passwordBox.LostFocus += new EventHandler(passwordBox_LostFocus);

            this.Icon = Properties.Resources.TempestIcon;
            this.FormClosing += new FormClosingEventHandler(LoginForm_FormClosing);

            // On success the name box already holds the saved name, so only the password box
            // switches to its placeholder.
            if(TryLoadSavedPassword())
            {
                SetPasswordBoxStyle(true);
                savePasswordBox.Checked = true;
            }
            else
            {
                nameBox.Text = "";
                passwordBox.Text = "";
                SetPasswordBoxStyle(false);
                savePasswordBox.Checked = false;
            }
        }

        private void LoginForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This runs on every close, so unticking the box removes a stored account even when no
            // login happened.
            if(!savePasswordBox.Checked)
                DeletePasswordStore();
        }
               
        /// <summary>
        /// UseSystemPasswordChar doubles as the mode flag: false means the box shows a placeholder
        /// and the saved hash is used. GetPasswordHash, the focus handlers and the success path all
        /// read it, so keep it in step with the text.
        /// </summary>
        private void SetPasswordBoxStyle(bool useSavedPassword)
        {
            // Saved password
            if(useSavedPassword)
            {
                passwordBox.UseSystemPasswordChar = false;
                passwordBox.Text = "Password Saved";
                passwordBox.ForeColor = System.Drawing.Color.Gray;
                passwordBox.Font = new System.Drawing.Font(passwordBox.Font, System.Drawing.FontStyle.Italic);
            }
            // Input password
            else
            {
                passwordBox.UseSystemPasswordChar = true;
                passwordBox.ForeColor = System.Drawing.Color.Black;
                // Switching back does not clear the text; callers clear it where needed.
                passwordBox.Font = new System.Drawing.Font(passwordBox.Font, System.Drawing.FontStyle.Regular);
            }
        }

        private void passwordBox_GotFocus(object sender, EventArgs e)
        {
            // No need to switch over to an input password style since
            // we have already entered the standard password state.
            if (passwordBox.UseSystemPasswordChar)
                return;
            
            // Switch over to normal password entering mode.
            SetPasswordBoxStyle(false);
            // Clears the placeholder so it is never hashed as a typed password.
            passwordBox.Text = "";
        }

        /// <summary>
        /// Leaving a blank box restores the placeholder only when a saved hash exists; otherwise
        /// the box stays empty and Connect asks for a password.
        /// </summary>
        private void passwordBox_LostFocus(object sender, EventArgs e)
        {
            // Check if we are in input mode
            if (!passwordBox.UseSystemPasswordChar)
                return;

            // Make sure a password was previously saved
            if (savedPasswordHash == null)
                return;
            
            // Check if the password is blank - the user did not intend to select a new password
            if (passwordBox.Text != "")
                return;

            // Switch back to a saved password state.
            SetPasswordBoxStyle(true);
        }

        private Client CreateClient()
        {
            Client client = new Client();

            // This line is necessary to make sure the event is handled - the control has to have a window 
            // underlying handle when adding an event handler.
            IntPtr tmp = client.Handle;
            client.FormClosed += new FormClosedEventHandler(client_FormClosed);
            client.ConnectionSevered += new NoParameterDelegate(client_ConnectionSevered);
            client.ConnectionResponse += new ConnectionResponseEventDelegate(client_ConnectionResponse);
            client.AuthenticationDemanded += new AuthenticationEventDelegate(client_AuthenticationDemanded);
            return client;
        }

        void client_AuthenticationDemanded(byte[] salt, byte[] random)
        {
            // passwordHash is set in connectButton_Click before Start, so it belongs to this
            // attempt.
            byte[] saltedPasswordHash = Util.BuildSaltedPasswordHash(salt, passwordHash);
            string hashString = Util.BuildFinalPasswordHashString(random, saltedPasswordHash);
            client.SendAuthentication(hashString);
        }

        void client_ConnectionResponse(Messages.ConnectionStatusEnum status)
        {
            if(status == Messages.ConnectionStatusEnum.Success)
            {
                this.Hide();
                client.Show();

                // The file is rewritten only when a password was typed; with the placeholder
                // showing, the file already holds this hash.
                if (passwordBox.UseSystemPasswordChar && savePasswordBox.Checked)
                    SaveNameAndPassword();
                else if (savedPasswordHash != null && savePasswordBox.Checked == false)
                    DeletePasswordStore();
            }
            else
            {
                string message;
                // Statuses not listed here fall through to the generic connection failure.
                switch(status)
                {
                    case Messages.ConnectionStatusEnum.AlreadyLoggedIn:
                        message = "The user '" + UserName + "' is already connected. If you were recently disconnected, please try again in a few minutes.";
                        break;
                    case Messages.ConnectionStatusEnum.BadPassword:
                        message = "Invalid name or password.";
                        break;
                    case Tempest.Messages.ConnectionStatusEnum.WrongVersion:
                        message = "Your version of Tempest is out of date. Please update Tempest from the auto-updater.";
                        break;
                    case Tempest.Messages.ConnectionStatusEnum.CouldNotConnect:
                    default:
                        message = "Could not connect to the server.";
                        break;

                }
                MessageBox.Show(message, "Error");
                connectButton.Enabled = true;
                // This path is also reached from the catch in connectButton_Click, where client
                // may be null or only partly started.
                if (client != null)
                {
                    client.Dispose();
                    client = null;
                }
                nameBox.Focus();
            }
        }

        private bool TryLoadSavedPassword()
        {
            // Check if application data directory exists
            if (!Directory.Exists(appDataPath))
                return false;

            // Check if the account preferences file exists
            if (!File.Exists(accountFilePath))
                return false;

            // Try reading preferences file
            try
            {
                // Layout: int32 name length, name bytes, int32 length of the protected hash,
                // protected hash bytes. SaveNameAndPassword must write the same layout.
                using (FileStream fs = File.OpenRead(accountFilePath))
                {
                    BinaryReader br = new BinaryReader(fs);
                    int nameLength = br.ReadInt32();
                    string name = System.Text.Encoding.UTF8.GetString(br.ReadBytes(nameLength));
                    int hashLength = br.ReadInt32();
                    byte[] hashStore = br.ReadBytes(hashLength);
                    // CurrentUser scope means only the same Windows user can unprotect. Any read
                    // or decrypt failure counts as no saved password, and the name box is filled
                    // only after this succeeds.
                    savedPasswordHash = ProtectedData.Unprotect(hashStore, entropy, DataProtectionScope.CurrentUser);
                    nameBox.Text = name;
                    br.Close();
                    fs.Close();
                }
            }
            catch (Exception)
            {
                savedPasswordHash = null;
                return false;
            }
            return true;
        }

        private void SaveNameAndPassword()
        {
            try
            {
                if (!Directory.Exists(appDataPath))
                    Directory.CreateDirectory(appDataPath);

                // FileMode.Create truncates any earlier file. Write errors are swallowed, so a
                // login still goes ahead without saving.
                using (FileStream fs = File.Open(accountFilePath, FileMode.Create))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    byte[] name = Util.GetBytes(nameBox.Text);
                    bw.Write(name.Length);
                    bw.Write(name);
                    // Only the password hash is stored, encrypted for the current Windows user;
                    // the name is written as plain bytes.
                    byte[] hashStore = ProtectedData.Protect(passwordHash, entropy, DataProtectionScope.CurrentUser);
                    bw.Write(hashStore.Length);
                    bw.Write(hashStore);
                    bw.Close();
                    fs.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void DeletePasswordStore()
        {
            try
            {
                if (!Directory.Exists(appDataPath))
                    return;

                if (!File.Exists(accountFilePath))
                    return;

                // Errors are ignored, and a file left behind is loaded again on the next start.
                File.Delete(accountFilePath);
            }
            catch (Exception)
            {
            }
        }

        private byte[] GetPasswordHash()
        {
            // Do we need to update the password hash?
            if (passwordBox.UseSystemPasswordChar)
            {
                // A typed password is hashed here; the placeholder text never is.
                return Util.GetHash(Util.GetBytes(passwordBox.Text));
            }
            else
            {
                return savedPasswordHash;
            }
        }

        private void client_ConnectionSevered()
        {
            MessageBox.Show("Lost connection to the server.", "Error",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            // The chat window is disposed so the next connect builds a new one, and this form is
            // shown again.
            client.Hide();
            client.Dispose();
            client = null;
            connectButton.Enabled = true;
            nameBox.Focus();
            this.Show();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            nameBox.Focus();
        }

        /// <summary>
        /// Handles the KeyDown event of the LoginForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance 
        /// containing the event data.</param>
        private void LoginForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter connects only as the Connect button would, so not while it is disabled.
            if (e.KeyCode == Keys.Return && connectButton.Enabled)
            {
                // Taking focus first fires the password box's LostFocus, as a click would, so a
                // blank box falls back to the saved password before the checks.
                connectButton.Focus();
                connectButton_Click(sender, e);
                // Keeps Enter from reaching the focused control.
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the FormClosed event of the client control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosedEventArgs"/> instance 
        /// containing the event data.</param>
        private void client_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the chat window also closes this form, which ends the message loop started
            // in Main.
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the quitButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void quitButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the connectButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void connectButton_Click(object sender, EventArgs e)
        {
            // Check for updates before we allow the client to login.
            List<string> updatesNeeded = null;
            // If the check throws, updatesNeeded stays null and the method returns below, so no
            // login happens without a completed update check.
            UpdateForm form = new UpdateForm();
            try
            {
                updatesNeeded = form.GetFilesNeeded();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tempest was unable to check for updates. More information:\n" + ex.Message, "Warning");
            }

            if (updatesNeeded == null)
            {
                return;
            }

            if (updatesNeeded != null && updatesNeeded.Count > 0)
            {
                this.Hide();
                form.Show();
                // The handlers are attached before StartDownload so they are in place when the
                // download reports its outcome.
                form.UpdateSuccessful += new EventHandler(updateForm_UpdateSuccessful);
                form.UpdateCanceled += new EventHandler(updateForm_UpdateCanceled);
                form.StartDownload(updatesNeeded);
                return;
            }

            if(UserName == "")
            {
                MessageBox.Show("Please enter a name.", "Error");
                nameBox.Focus();
                return;
            }

            if(passwordBox.Text == "")
            {
                MessageBox.Show("Please enter a password.", "Error");
                nameBox.Focus();
                return;
            }

            // The button stays disabled until a failed response or a severed connection re-enables
            // it; Enter checks this too.
            connectButton.Enabled = false;
            // Any failure while hashing, creating or starting the client is reported as
            // CouldNotConnect, which re-enables the button and disposes the client.
            try
            {
                // passwordHash must be set before Start, because the authentication request
                // handler reads it.
                passwordHash = GetPasswordHash();
                client = CreateClient();
                client.Start(UserName, Server, 6112);
            }
            catch (Exception)
            {
                // For some reason the client would not connect to the server. 
                client_ConnectionResponse(Tempest.Messages.ConnectionStatusEnum.CouldNotConnect);
            }
        }

        void updateForm_UpdateCanceled(object sender, EventArgs e)
        {
            MessageBox.Show("UpdateCanceled");
            UpdateForm form = (UpdateForm)sender;
            form.Close();
            this.Show();
            return;
        }

        void updateForm_UpdateSuccessful(object sender, EventArgs e)
        {
            UpdateForm form = (UpdateForm)sender;
            // Only a result of OK starts the updated program; this form then closes and the
            // process ends.
            if (form.DialogResult == DialogResult.OK)
            {
                // Remove the "downloaded from the internet" security attribute.
                try { File.Delete(Program.TempestExePath + ":Zone.Identifier"); }
                catch (Exception) { }

                System.Diagnostics.Process.Start(Program.TempestExePath);
                Close();
            }
        }
        
        private void createAccountButton_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(
                "http://www.chessclub.example/CreateAccount.aspx");
        }
    }
}
