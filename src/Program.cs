/*
 * Starts the client in one of two ways. When the running executable is not inside the per-user
 * Tempest folder, ConfigureForFirstRun asks the user to confirm. It then moves or copies the
 * executable into that folder, writes a version list, creates shortcuts and runs an UpdateForm
 * whose success handler launches the installed copy. When the executable is already in that
 * folder, the login form runs directly. The static paths are all rooted at appDataPath and are
 * exposed for use by the rest of the client, for example the login form's account file and its
 * relaunch after an update.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Tempest.Client
{
    static class Program
    {
        /// <summary>
        /// The install folder under LocalApplicationData. NeedsConfiguration compares the running
        /// executable's folder against this exact string.
        /// </summary>
        private static string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tempest");
        private static string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        private static string startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
        private static string tempestExePath = Path.Combine(appDataPath, "Tempest.exe");
        private static string gruntDllPath = Path.Combine(appDataPath, "Grunt.dll");
        private static string messagesDllPath = Path.Combine(appDataPath, "Tempest.Messages.dll"); 
        private static string versionFilePath = Path.Combine(appDataPath, "version.xml");
        private static string settingsFilePath = Path.Combine(appDataPath, "settings.xml");
        // Read when used, as Settings reads its file from settingsFilePath above.
        private static string websiteAppPath { get { return Settings.WebsiteAppPath; } }
        /// <summary>
        /// Joined with '/' by plain concatenation rather than Path.Combine, so no platform
        /// separator is inserted. GetWebsiteAppFile builds names the same way.
        /// </summary>
        private static string webVersionFilePath { get { return websiteAppPath + "/version.xml"; } }

        /// <summary>
        /// The entry assembly's four-part version, written into the version list during first-run
        /// setup.
        /// </summary>
        public static string VersionString { get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); } }
        public static string AppDataPath { get { return appDataPath; } }
        public static string VersionFilePath { get { return versionFilePath; } }
        public static string SettingsFilePath { get { return settingsFilePath; } }
        public static string WebsiteAppPath { get { return websiteAppPath; } }
        public static string TempestExePath { get { return tempestExePath; } }
        public static string WebVersionFilePath { get { return webVersionFilePath; } }

        public static string GetWebsiteAppFile(string filename)
        {
            return websiteAppPath + "/" + filename;
        }

        public static string GetLocalAppFile(string filename)
        {
            return Path.Combine(appDataPath, filename);
        }


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must run before any form is created; Windows Forms throws if compatible
            // text rendering is set after a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (NeedsConfiguration())
            {
                try
                {
                    ConfigureForFirstRun();
                }
                catch (Exception e)
                {
                    MessageBox.Show(
                        "Tempest was unable to configure itself. If Tempest is already open, please close all instances of Tempest and try again." +
                        "\nMore info:\n" + e.Message,
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            else
            {
                // Only reached when the executable already runs from the install folder, which is
                // how the copy launched after first-run setup ends up here.
                Application.Run(new LoginForm());
            }
        }

        private static bool NeedsConfiguration()
        {
            // Ordinal, case-sensitive string comparison with no path normalization, so the same
            // folder written with different casing counts as needing configuration.
            return appDataPath != Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        private static void ConfigureForFirstRun()
        {
            DialogResult result = MessageBox.Show(
                "Tempest will now configure itself and download any available updates. Application files will be stored in the directory:" +
                "\n\n\t" + appDataPath + "\n\nA shortcut to Tempest will be placed in your start menu and on your desktop.",
                "Welcome to Tempest", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            // Cancelling leaves the disk untouched, and Main then returns, so the process exits.
            if (result == DialogResult.Cancel)
                return;

            if (!Directory.Exists(appDataPath))
                Directory.CreateDirectory(appDataPath);

            // File.Move and File.Copy both throw when the destination exists, so an older
            // installed executable is removed first. This throws if that file is locked, which the
            // error message in Main covers.
            if (File.Exists(tempestExePath))
                File.Delete(tempestExePath);

            // An executable started from inside the Internet cache folder is copied and left in
            // place; from anywhere else it is moved, so its old location no longer holds it.
            // Contains is a case-sensitive substring test.
            if (!Application.StartupPath.Contains(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)))
                File.Move(Application.ExecutablePath, tempestExePath);
            else
                File.Copy(Application.ExecutablePath, tempestExePath);

            // This overwrites any existing version file with one that lists only Tempest.exe at
            // the running version.
            WriteNewFileVersionList();

            CreateShortcut(tempestExePath, Path.Combine(desktopPath, "Tempest.lnk"));
            CreateShortcut(tempestExePath, Path.Combine(startMenuPath, "Tempest.lnk"));

            UpdateForm updateForm = new UpdateForm();
            updateForm.Load += new EventHandler(updateForm_Load);
            updateForm.UpdateSuccessful += new EventHandler(updateForm_UpdateSuccessful);
            updateForm.UpdateCanceled += new EventHandler(updateForm_UpdateCanceled);
            // Blocks until the update form closes. The download is started from its Load handler,
            // with no file list, unlike the login form's call.
            Application.Run(updateForm);
        }

        private static void CreateShortcut(string sourceFile, string shortcutFile)
        {
            // An empty string is rejected with ArgumentNullException as well, not only null.
            if (String.IsNullOrEmpty(sourceFile))
                throw new ArgumentNullException(nameof(sourceFile));
            if (String.IsNullOrEmpty(shortcutFile))
                throw new ArgumentNullException(nameof(shortcutFile));

            using (ShellLink link = new ShellLink())
            {
                link.Target = sourceFile;
                // The shortcut starts the program in the install folder.
                link.WorkingDirectory = Path.GetDirectoryName(sourceFile);
                link.Description = "Tempest";
                link.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                link.Save(shortcutFile);
            }
        }

        private static void WriteNewFileVersionList()
        {
            // The false argument truncates any existing file. Encoding.UTF8 also writes a
            // byte-order mark before the XML declaration.
            using (TextWriter writer = new StreamWriter(versionFilePath, false, System.Text.Encoding.UTF8))
            {
                writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                writer.WriteLine("<files>");
                writer.WriteLine("  <file name=\"Tempest.exe\" version=\"" + VersionString + "\" />");
                writer.WriteLine("</files>");
            }
        }

        #region UpdateForm Events

        /// <summary>
        /// Closing the form ends Application.Run in ConfigureForFirstRun, and the process exits
        /// without launching anything.
        /// </summary>
        static void updateForm_UpdateCanceled(object sender, EventArgs e)
        {
            UpdateForm updateForm = (UpdateForm)sender;
            updateForm.Close();
        }

        private static void updateForm_UpdateSuccessful(object sender, EventArgs e)
        {
            UpdateForm updateForm = (UpdateForm)sender;
            // Nothing is launched unless the form's DialogResult is OK.
            if (updateForm.DialogResult == DialogResult.OK)
            {
                // Remove the "downloaded from the internet" security attribute.
                try { File.Delete(TempestExePath + ":Zone.Identifier"); }
                catch (Exception) { }
                
                // The new process runs from appDataPath, so its own NeedsConfiguration check is
                // false and it shows the login form. This process exits once the form below
                // closes.
                System.Diagnostics.Process.Start(tempestExePath);
                updateForm.Close();
            }
        }

        private static void updateForm_Load(object sender, EventArgs e)
        {
            UpdateForm updateForm = (UpdateForm)sender;
            // Load runs once, before the form is first shown, so the download starts as soon as
            // the form appears.
            updateForm.StartDownload();
        }

        #endregion
    }
}
