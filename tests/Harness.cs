/*
 * Shared helpers for the UI tests. They start one server, serve update files over HTTP, log
 * clients in, and reach controls and private members by reflection. Every wait goes through Pump,
 * which runs the Windows Forms message loop so that network events and dialogs make progress on
 * the test thread. Dialogs and message boxes block the code that opens them, so Message and
 * OnDialog register a timer before the triggering action, and that timer acts on the dialog from
 * inside its modal loop. Test parallelization is switched off because the server, the port, the
 * site folder and the saved account are shared by every test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Tempest.Client;
using Tempest.Messages;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tempest.Tests
{
    /// <summary>
    /// Starts the stand-in server once, logs clients in the way LoginForm does, pumps the UI thread
    /// and reaches the controls a user would use.
    /// </summary>
    static class Harness
    {
        /// <summary>
        /// Every client login and the server share this fixed port unless a caller passes another
        /// one.
        /// </summary>
        public const int Port = 6112;
        /// <summary>
        /// There is one server per test run. Login creates it lazily, RestartServer replaces it and
        /// StopServer clears it.
        /// </summary>
        private static Tempest.Server.Server server;

        public static Tempest.Server.Server StartServer(int port)
        {
            // The accounts file is looked up in the folder of the test assembly.
            Tempest.Server.Server started = new Tempest.Server.Server(Path.Combine(Path.GetDirectoryName(typeof(Harness).Assembly.Location), "accounts.xml"));
            started.Start(port);
            return started;
        }

        public static void RestartServer()
        {
            if (server != null)
                server.Stop();
            server = StartServer(Port);
        }

        public static void StopServer()
        {
            if (server != null)
                server.Stop();
            server = null;
        }

        /// <summary>
        /// Built once when Harness is first used. The process id in the name keeps two runs on one
        /// machine from sharing a folder.
        /// </summary>
        private static readonly string siteRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tempest-site-" + Process.GetCurrentProcess().Id)).FullName;
        private static Process site;

        /// <summary>
        /// Disposing empties the served folder, so after ServeSite's result is disposed the HTTP
        /// server has no files left to return.
        /// </summary>
        private class SiteFolder : IDisposable
        {
            public void Dispose()
            {
                foreach (string file in Directory.GetFiles(siteRoot))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Serves a folder's files over HTTP on 127.0.0.1:8124, the update site that settings.xml
        /// names, until the result is disposed; then every address answers 404. Python's
        /// http.server serves the whole run, as the README's start serves the site.
        /// </summary>
        public static IDisposable ServeSite(string folder)
        {
            if (site == null)
            {
                // python3 must be on PATH. It is started once per run and serves siteRoot for
                // every later ServeSite call.
                site = Process.Start(new ProcessStartInfo("python3", "-m http.server 8124 --bind 127.0.0.1 --directory " + siteRoot) { UseShellExecute = false, RedirectStandardError = true });
                // Standard error is redirected and read asynchronously by a handler that discards
                // it, so the pipe is drained and the child cannot stall on a full buffer.
                site.ErrorDataReceived += (sender, e) => { };
                site.BeginErrorReadLine();
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => site.Kill();
                // Polls until a TCP connection to the port succeeds, for at most Pump's 5000 ms
                // default, so the first request does not meet a closed port.
                Pump(() =>
                {
                    try { using (new System.Net.Sockets.TcpClient("127.0.0.1", 8124)) return true; }
                    catch (Exception) { return false; }
                });
            }
            // The folder is emptied first because File.Copy without overwrite throws when a file
            // of the same name is still present.
            new SiteFolder().Dispose();
            foreach (string file in Directory.GetFiles(folder))
                File.Copy(file, Path.Combine(siteRoot, Path.GetFileName(file)));
            return new SiteFolder();
        }

        public static void WriteVersions(string file, params string[] nameAndVersion)
        {
            string list = "";
            // Arguments come in name, version pairs, so an odd count throws on the missing
            // version. For example ("settings.xml", "1") writes one file element with name
            // settings.xml and version 1, and a null version leaves the version attribute out.
            for (int i = 0; i < nameAndVersion.Length; i += 2)
                list += "<file name=\"" + nameAndVersion[i] + "\"" + (nameAndVersion[i + 1] == null ? "" : " version=\"" + nameAndVersion[i + 1] + "\"") + " />";
            File.WriteAllText(file, "<?xml version=\"1.0\"?><files>" + list + "</files>");
        }

        /// <summary>
        /// Runs trigger and returns the text of the message box it shows, closing the box.
        /// </summary>
        public static string Message(Action trigger)
        {
            string text = null;
            // A Windows Forms timer ticks on the UI thread, including while that thread sits in
            // the message box's modal loop. That lets the box be read and closed while trigger is
            // still inside it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // The box is found by its runtime type name. Its text comes from that type's
                // private msgbox_text field.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                if (box == null)
                    return;
                timer.Stop();
                text = (string)Field(box, "msgbox_text");
                box.Close();
            };
            timer.Start();
            trigger();
            // Returns null when no message box appears within three seconds.
            Pump(() => text != null, 3000);
            timer.Stop();
            return text;
        }

        /// <summary>
        /// The condition is tested before each wait, so one already true returns true at once
        /// without running events. Otherwise it runs pending UI events and sleeps 5 ms per round,
        /// and returns false once the time limit passes. The condition runs on the UI thread and
        /// may read controls.
        /// </summary>
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        public static void Wait(int milliseconds)
        {
            // The condition is never true, so this always runs the message loop for the full time
            // and returns false.
            Pump(() => false, milliseconds);
        }

        /// <summary>
        /// Connects as LoginForm does: the password's hash answers the server's demand.
        /// </summary>
        public static Client.Client Login(string name, string password, out ConnectionStatusEnum? status, int port = Port)
        {
            // Only a login on the default port starts the shared server, so a login to another
            // port can fail on purpose.
            if (server == null && port == Port)
                server = StartServer(Port);
            Client.Client client = new Client.Client();
            // Reading Handle makes the window create its handle before the connection starts.
            IntPtr handle = client.Handle;
            ConnectionStatusEnum? answer = null;
            // Answers the server's challenge with a chain of hashes. The password bytes are
            // hashed, the result is salted with the server's salt, and that is combined with the
            // random bytes.
            client.AuthenticationDemanded += (salt, random) =>
                client.SendAuthentication(Util.BuildFinalPasswordHashString(random, Util.BuildSaltedPasswordHash(salt, Util.GetHash(Util.GetBytes(password)))));
            client.ConnectionResponse += s => answer = s;
            client.Start(name, "127.0.0.1", port);
            // Waits up to five seconds for an answer. status stays null if none arrives.
            Pump(() => answer != null);
            status = answer;
            if (answer == ConnectionStatusEnum.Success)
                client.Show();
            return client;
        }

        public static Client.Client Login(string name)
        {
            ConnectionStatusEnum? status;
            // Each account's password is taken to be its name in lower case, and any other outcome
            // fails the calling test.
            Client.Client client = Login(name, name.ToLowerInvariant(), out status);
            Xunit.Assert.Equal(ConnectionStatusEnum.Success, status);
            return client;
        }

        public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
        {
            // Searches depth first. Each child is tested before its own children, so the first
            // match in control order wins. Returns null when nothing matches.
            foreach (Control control in root.Controls)
            {
                T found = control as T;
                if (found != null && (match == null || match(found)))
                    return found;
                found = Find(control, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static Button Button(Control root, string text)
        {
            // Matches the exact caption, so "Offer Draw" and "Offer draw" count as different
            // buttons.
            return Find<Button>(root, b => b.Text == text);
        }

        public static string Chat(Client.Client client)
        {
            // Throws if the window holds no chat box.
            return Find<ChatBox>(client).Text;
        }

        public static void Type(Client.Client client, string text)
        {
            ChatSendBox box = Find<ChatSendBox>(client);
            box.Text = text;
            // Sends the text the same way the box does when the user submits it.
            box.ProcessMessage();
        }

        public static PlayerListBox Players(Client.Client client)
        {
            return Find<PlayerListBox>(client);
        }

        public static Player Player(Client.Client client, string name)
        {
            // Returns null while the list does not yet show that name, which lets callers pump on
            // it.
            return Players(client).Items.Cast<Player>().FirstOrDefault(p => p.Name == name);
        }

        public static object Call(object target, string method, params object[] arguments)
        {
            Type type = target.GetType();
            while (type != null)
            {
                // DeclaredOnly together with the walk up BaseType finds private methods declared
                // on base classes. A method is chosen only if its parameter count matches and each
                // argument is null or an instance of its parameter type. A boxed int matches an
                // int parameter, so Call(control, "TransformSquare", 3, 4, 0) can find a three-int
                // overload.
                MethodInfo info = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == arguments.Length
                        && m.GetParameters().Select((p, i) => arguments[i] == null || p.ParameterType.IsInstanceOfType(arguments[i])).All(ok => ok));
                if (info != null)
                    return info.Invoke(target, arguments);
                type = type.BaseType;
            }
            // Thrown only after every class up the chain has been searched.
            throw new MissingMethodException(target.GetType().Name, method);
        }

        public static object Field(object target, string name)
        {
            Type type = target.GetType();
            // GetField on a derived type does not return a base class's private fields, so the
            // loop climbs until one type declares the name. If no class has the field, type
            // becomes null and the call throws.
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
                type = type.BaseType;
            return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        /// <summary>
        /// Runs an action on the next dialog of type T that opens while the thread waits in it.
        /// </summary>
        public static void OnDialog<T>(Action<T> action) where T : Form
        {
            // Must be called before the action that opens the dialog, because ShowDialog blocks
            // until the timer's action closes it. The timer stops at the first visible dialog of
            // type T, so it acts only once.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                action(dialog);
            };
            timer.Start();
        }

        /// <summary>
        /// Opens a table through the New Table dialog with the given mode, as the user does.
        /// </summary>
        public static BoardControl NewTable(Client.Client client, GameType type, bool rated = false, bool isPrivate = false)
        {
            OnDialog<NewGameForm>(form =>
            {
                ((ComboBox)form.Controls.Find("modeBox", true)[0]).SelectedIndex = (int)type;
                ((CheckBox)form.Controls.Find("ratedBox", true)[0]).Checked = rated;
                ((CheckBox)form.Controls.Find("privateBox", true)[0]).Checked = isPrivate;
                Button(form, "OK").PerformClick();
            });
            // This click blocks in the dialog until the registered action presses OK.
            Button(client, "New Table").PerformClick();
            Pump(() => Board(client) != null);
            return Board(client);
        }

        public static BoardControl Board(Client.Client client)
        {
            return Find<BoardControl>(client);
        }

        public static LobbyViewBox Lobbies(Client.Client client)
        {
            return Find<LobbyViewBox>(client);
        }

        public static void Join(Client.Client client, int lobbyId)
        {
            LobbyViewBox view = Lobbies(client);
            // Lobby items are keyed by the id's decimal text. The code waits for the item because
            // the list fills from server messages.
            Pump(() => view.Items.Find(lobbyId.ToString(), false).Length > 0);
            view.Items.Find(lobbyId.ToString(), false)[0].Selected = true;
            Button(client, "Join Table").PerformClick();
            // Waits until this client's board shows the joined lobby, not just any board.
            Pump(() => Board(client) != null && ((Board)Field(Board(client), "board")).LobbyId == lobbyId);
        }

        public static Board GameBoard(Client.Client client)
        {
            // The game state sits behind the board control in a private field, and it is null when
            // the client has no board control.
            return (Board)Field(Board(client), "board");
        }

        public static void Sit(Client.Client client, int position)
        {
            BoardControl control = Board(client);
            ((Button[])Field(control, "playerButtons"))[position].PerformClick();
            // The player's name is the window title after the "Tempest - " prefix, so a title
            // "Tempest - bob" looks up bob. The wait also ends if the board control has been
            // disposed.
            Pump(() => control.IsDisposed || Player(client, client.Text.Substring("Tempest - ".Length)).Position == position);
        }

        /// <summary>
        /// Clicks a board square (in board coordinates) on the board control, as the mouse does.
        /// </summary>
        public static void ClickSquare(BoardControl control, int column, int row)
        {
            // Board coordinates are first mapped through the control's current perspective, so the
            // same column and row reach the same square whichever way the board is shown.
            object square = Call(control, "TransformSquare", column, row, (int)Field(control, "perspective"));
            System.Drawing.Point screen = (System.Drawing.Point)Call(control, "GetSquareScreenPosition", square);
            int size = (int)Field(control, "squareSize");
            // Aims at the middle of the square by adding half the square size to its top-left
            // screen position.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, screen.X + size / 2, screen.Y + size / 2, 0);
            // The protected mouse handlers are called directly, so no real mouse input or window
            // focus is needed.
            Call(control, "OnMouseDown", e);
            Call(control, "OnMouseUp", e);
        }

        public static void ClickAt(BoardControl control, int x, int y)
        {
            // Coordinates here are the control's own pixels, with no mapping from board squares.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Call(control, "OnMouseDown", e);
            Call(control, "OnMouseUp", e);
        }
    }
}
