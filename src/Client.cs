/*
 * Connects to a game server over TCP and shows its players, tables, chat and the board of the
 * joined table in one window. Both directions carry objects serialized with BinaryFormatter. A
 * background thread deserializes each incoming object and posts it with BeginInvoke to Dispatch on
 * the UI thread. Dispatch routes each message by type to a handler that updates the players and
 * lobbies dictionaries, the controls and the public events. Login runs in order: Start, then
 * AuthenticationDemanded, then SendAuthentication, then ConnectionResponse. Until that response
 * succeeds, me stays null, and the null me holds back notifications.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Tempest.Messages;

namespace Tempest.Client
{
    /// <summary>
    /// The main window: the connection to the server, the player list, the chat, the tables and
    /// the board of the table the user has joined. Messages are read on a background thread and
    /// handled on the UI thread.
    /// </summary>
    public class Client : Form
    {
        /// <summary>
        /// Every event is raised on the UI thread, from Dispatch or OnConnectionLost, and each is
        /// checked for null first.
        /// </summary>
        public event NoParameterDelegate ConnectionSevered;
        public event ConnectionResponseEventDelegate ConnectionResponse;
        public event AuthenticationEventDelegate AuthenticationDemanded;
        public event PlayerEventDelegate PlayerConnected;
        public event PlayerEventDelegate PlayerDisconnected;
        public event LobbyEventDelegate LobbyCreated;
        public event PrivateMessageEventDelegate PrivateMessageReceived;
        public event PlayerEventDelegate PlayerJoinedMyLobby;

        /// <summary>
        /// Opened by Start and closed by Dispose. Closing it makes the reader's blocking
        /// Deserialize throw, which ends the reader thread.
        /// </summary>
        private TcpClient connection;
        private NetworkStream stream;
        /// <summary>
        /// Shared by the reader thread and Send; Send locks on this instance so writes from several
        /// callers do not interleave on the stream.
        /// </summary>
        private readonly BinaryFormatter formatter = new BinaryFormatter();
        /// <summary>
        /// Set once by OnConnectionLost or Dispose. After that, Dispatch drops any messages still
        /// queued and the reader reports no loss.
        /// </summary>
        private bool closing;
        /// <summary>
        /// True once any ConnectionResponse has arrived. OnConnectionLost uses it to choose between
        /// a failed connect and a severed session.
        /// </summary>
        private bool responded;
        /// <summary>
        /// Set when this client sends settings for a new table. The next unknown lobby's settings
        /// then raise no LobbyCreated and clear the flag, whichever client created that lobby.
        /// </summary>
        private bool creatingLobby;

        /// <summary>
        /// Keyed by PlayerId. It is filled by PlayerConnected messages, including this client's own
        /// entry, which OnConnectionResponse looks up.
        /// </summary>
        private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        /// <summary>
        /// Keyed by LobbyId. An entry is added on the first LobbySettings for an id and removed
        /// when that lobby raises LobbyAbandoned.
        /// </summary>
        private readonly Dictionary<int, Lobby> lobbies = new Dictionary<int, Lobby>();
        private readonly OutsourceFactory<GameType, Board, Lobby> boardFactory = new OutsourceFactory<GameType, Board, Lobby>();
        private readonly OutsourceFactory<GameType, BoardControl, Board> boardControlFactory = new OutsourceFactory<GameType, BoardControl, Board>();
        /// <summary>
        /// Holds one entry per ChatMessageType set in SetChatStyles. AddChat indexes it directly,
        /// so a type with no entry throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ChatMessageType, FontOptions> chatStyles = new Dictionary<ChatMessageType, FontOptions>();
        private Player me;
        /// <summary>
        /// Set together by OpenBoard and cleared together by CloseBoard, so board is non-null
        /// exactly while boardControl is.
        /// </summary>
        private Board board;
        private BoardControl boardControl;

        private readonly LobbyViewBox lobbyView = new LobbyViewBox();
        private readonly PlayerListBox playerList = new PlayerListBox();
        private readonly ChatBox chatBox = new ChatBox();
        private readonly ChatSendBox chatSendBox = new ChatSendBox();
        private readonly RatingsLegend ratingsLegend = new RatingsLegend();
        private readonly ComboBox gameTypeBox = new ComboBox();
        private readonly Panel tablePanel = new Panel();
        private readonly Panel lobbyPanel = new Panel();
        private readonly Button newTableButton = new Button();
        private readonly Button joinTableButton = new Button();
        private readonly Notifier notifier = new Notifier();

        /// <summary>
        /// InitializeLayout must run before SetChatStyles, because SetChatStyle copies chatBox.Font
        /// into each style.
        /// </summary>
        public Client()
        {
            Text = "Tempest";
            Icon = Properties.Resources.TempestIcon;
            ClientSize = new Size(1000, 720);
            InitializeLayout();
            RegisterBoards();
            SetChatStyles();
            notifier.ConnectEvents(this);
        }

        #region Layout

        /// <summary>
        /// Builds the nested panels and wires control events to the senders and handlers below.
        /// </summary>
        private void InitializeLayout()
        {
            newTableButton.Text = "New Table";
            newTableButton.Size = new Size(100, 24);
            newTableButton.Click += new EventHandler(newTableButton_Click);
            joinTableButton.Text = "Join Table";
            joinTableButton.Size = new Size(100, 24);
            joinTableButton.Location = new Point(104, 0);
            joinTableButton.Click += new EventHandler(joinTableButton_Click);
            Panel lobbyButtons = new Panel { Dock = DockStyle.Top, Height = 26 };
            lobbyButtons.Controls.AddRange(new Control[] { newTableButton, joinTableButton });
            lobbyView.Dock = DockStyle.Fill;
            // Activating a list item joins the table just as the Join Table button does.
            lobbyView.ItemActivate += new EventHandler(joinTableButton_Click);
            lobbyPanel.Dock = DockStyle.Fill;
            lobbyPanel.Controls.Add(lobbyView);
            lobbyPanel.Controls.Add(lobbyButtons);
            tablePanel.Dock = DockStyle.Fill;
            tablePanel.Controls.Add(lobbyPanel);

            gameTypeBox.Dock = DockStyle.Top;
            gameTypeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Items follow the enum's value order, and gameTypeBox_SelectedIndexChanged casts the
            // selected index straight back to GameType, so the two orders must match.
            foreach (GameType type in Enum.GetValues(typeof(GameType)))
                gameTypeBox.Items.Add(Util.GetGameTypeName(type));
            gameTypeBox.SelectedIndex = 0;
            // The handler is attached after the initial selection, so the startup choice of index
            // 0 raises no event.
            gameTypeBox.SelectedIndexChanged += new EventHandler(gameTypeBox_SelectedIndexChanged);
            playerList.Dock = DockStyle.Fill;
            playerList.PrivateMessage += new PlayerEventDelegate(playerList_PrivateMessage);
            playerList.FollowPlayer += new PlayerEventDelegate(playerList_FollowPlayer);
            playerList.PlayerIgnored += new PlayerEventDelegate(player => SetIgnored(player, true));
            playerList.PlayerUnignored += new PlayerEventDelegate(player => SetIgnored(player, false));
            playerList.PlayerInvited += new PlayerEventDelegate(player => SendLobbyAction(LobbyActionType.Invite, player.PlayerId));
            playerList.PlayerKicked += new PlayerEventDelegate(player => SendLobbyAction(LobbyActionType.Kick, player.PlayerId));
            ratingsLegend.Dock = DockStyle.Bottom;
            ratingsLegend.Height = 112;
            Panel playerPanel = new Panel { Dock = DockStyle.Right, Width = 200 };
            playerPanel.Controls.Add(playerList);
            playerPanel.Controls.Add(gameTypeBox);
            playerPanel.Controls.Add(ratingsLegend);

            chatBox.Dock = DockStyle.Fill;
            chatBox.ReadOnly = true;
            chatBox.BackColor = Color.White;
            chatSendBox.Dock = DockStyle.Bottom;
            chatSendBox.KeyDown += new KeyEventHandler(chatSendBox_KeyDown);
            // Plain chat is only sent here. This client's own line appears when the server's
            // ChatMessage naming this player arrives and OnChatMessage styles it as Mine.
            chatSendBox.Message += new MessageDelegate(text => Send(new ChatMessage { Text = text }));
            chatSendBox.PrivateMessage += new ParameterizedMessageDelegate(chatSendBox_PrivateMessage);
            chatSendBox.Ignore += new MessageDelegate(name => SetIgnored(name, true));
            chatSendBox.Unignore += new MessageDelegate(name => SetIgnored(name, false));
            chatSendBox.SetServerWelcome += new MessageDelegate(text => SendAdminCommand(AdminCommandType.Welcome, text));
            chatSendBox.Broadcast += new MessageDelegate(text => SendAdminCommand(AdminCommandType.Broadcast, text));
            chatSendBox.Ban += new MessageDelegate(name => SendAdminCommand(AdminCommandType.Ban, name));
            chatSendBox.Unban += new MessageDelegate(name => SendAdminCommand(AdminCommandType.Unban, name));
            chatSendBox.Mute += new MessageDelegate(name => SendAdminCommand(AdminCommandType.Mute, name));
            chatSendBox.Unmute += new MessageDelegate(name => SendAdminCommand(AdminCommandType.Unmute, name));
            // Unrecognised slash commands are reported locally in the System style and nothing is
            // sent.
            chatSendBox.CommandError += new MessageDelegate(text => AddChat(text, ChatMessageType.System));
            Panel chatPanel = new Panel { Dock = DockStyle.Bottom, Height = 180 };
            chatPanel.Controls.Add(chatBox);
            chatPanel.Controls.Add(chatSendBox);

            // WinForms docks controls in reverse order of addition. chatPanel, added last, is
            // docked first and spans the full width at the bottom. playerPanel takes the right
            // side above it, and tablePanel, added first, fills what remains. The inner panels use
            // the same order.
            Controls.Add(tablePanel);
            Controls.Add(playerPanel);
            Controls.Add(chatPanel);
        }

        /// <summary>
        /// OpenBoard creates the Board and then the BoardControl for a lobby's GameType through
        /// these two factories.
        /// </summary>
        private void RegisterBoards()
        {
            boardFactory.Register(GameType.Standard, lobby => new Board(lobby, 8, 8, 2));
            boardFactory.Register(GameType.StandardFourWay, lobby => new Board(lobby, 8, 8, 2));
            boardFactory.Register(GameType.Crazyhouse, lobby => new Board(lobby, 8, 8, 2));
            boardFactory.Register(GameType.FourPlayerStandard, lobby => new Board(lobby, 12, 12, 4));
            boardFactory.Register(GameType.FourPlayerCrazyhouse, lobby => new Board(lobby, 12, 12, 4));
            boardFactory.Register(GameType.Bughouse, lobby => new Board(lobby, 16, 8, 4));
            // The lambdas read me when a control is created in OpenBoard, by which time the login
            // has set me, not when they are registered.
            boardControlFactory.Register(GameType.Standard, b => new StandardBoardControl(b, me));
            boardControlFactory.Register(GameType.StandardFourWay, b => new StandardBoardControl(b, me));
            boardControlFactory.Register(GameType.Crazyhouse, b => new CrazyhouseBoardControl(b, me));
            boardControlFactory.Register(GameType.FourPlayerStandard, b => new FourWayBoardControl(b, me));
            boardControlFactory.Register(GameType.FourPlayerCrazyhouse, b => new FourWayCrazyhouseBoardControl(b, me));
            boardControlFactory.Register(GameType.Bughouse, b => new BughouseBoardControl(b, me));
        }

        private void SetChatStyles()
        {
            SetChatStyle(ChatMessageType.Mine, FontStyle.Regular, Color.DarkBlue);
            SetChatStyle(ChatMessageType.Global, FontStyle.Regular, Color.Black);
            SetChatStyle(ChatMessageType.Lobby, FontStyle.Regular, Color.DarkGreen);
            SetChatStyle(ChatMessageType.Private, FontStyle.Italic, Color.Purple);
            SetChatStyle(ChatMessageType.Server, FontStyle.Bold, Color.DarkRed);
            SetChatStyle(ChatMessageType.Game, FontStyle.Bold, Color.DarkOrange);
            SetChatStyle(ChatMessageType.System, FontStyle.Italic, Color.Gray);
        }

        private void SetChatStyle(ChatMessageType type, FontStyle style, Color color)
        {
            // The style keeps only a FontStyle on the chat box's base font; AddChat builds the
            // actual Font when text is appended.
            chatStyles[type] = new FontOptions { Font = chatBox.Font, FontSettings = style, Color = color };
        }

        /// <summary>
        /// Places the caret at the end with an empty selection, so the selection font and color
        /// apply only to the appended text. A newline is prepended unless the box is empty. For
        /// example, the first line goes in as "text" and the second as "\ntext".
        /// </summary>
        public void AddChat(string text, ChatMessageType type)
        {
            FontOptions options = chatStyles[type];
            chatBox.SelectionStart = chatBox.TextLength;
            chatBox.SelectionLength = 0;
            chatBox.SelectionFont = new Font(options.Font, options.FontSettings);
            chatBox.SelectionColor = options.Color;
            chatBox.AppendText((chatBox.TextLength == 0 ? "" : "\n") + text);
            chatBox.ScrollToCaret();
        }

        #endregion

        #region Connection

        /// <summary>
        /// Connects and asks to log in as name; the server answers with AuthenticationDemanded.
        /// </summary>
        public void Start(string name, string host, int port)
        {
            // The TcpClient constructor connects synchronously and throws to the caller if the
            // host cannot be reached.
            connection = new TcpClient(host, port);
            stream = connection.GetStream();
            Thread reader = new Thread(Read);
            // As a background thread, the reader does not keep the process alive after the window
            // closes.
            reader.IsBackground = true;
            reader.Start();
            // The server is expected to answer with AuthenticationDemand, which
            // OnAuthenticationDemand turns into the AuthenticationDemanded event;
            // SendAuthentication sends the reply.
            Send(new ConnectionRequest { Name = name, NetworkVersion = Util.NETWORK_VERSION });
        }

        public void SendAuthentication(string hash)
        {
            Send(new AuthenticationReply { Hash = hash });
        }

        /// <summary>
        /// Exceptions are swallowed, so callers never see send failures; a broken connection
        /// surfaces only through the reader.
        /// </summary>
        private void Send(object message)
        {
            try
            {
                lock (formatter)
                    formatter.Serialize(stream, message);
            }
            catch (Exception)
            {
                // The reader notices the broken connection and reports it.
            }
        }

        /// <summary>
        /// Loops until Deserialize throws, either because the stream closed or the data could not
        /// be read. Each object is posted with BeginInvoke, so the handlers run on the UI thread in
        /// arrival order.
        /// </summary>
        private void Read()
        {
            try
            {
                while (true)
                {
                    object message = formatter.Deserialize(stream);
                    BeginInvoke(new Action<object>(Dispatch), message);
                }
            }
            catch (Exception)
            {
                // BeginInvoke throws when the window has no handle. The closing check keeps a
                // shutdown started by Dispose from being reported as a lost connection.
                if (!closing && IsHandleCreated)
                    BeginInvoke(new NoParameterDelegate(OnConnectionLost));
            }
        }

        /// <summary>
        /// Runs its body at most once, because it sets closing. Before any response it reports
        /// CouldNotConnect. After a successful login it raises ConnectionSevered. After a failed
        /// response it raises nothing.
        /// </summary>
        private void OnConnectionLost()
        {
            if (closing)
                return;
            closing = true;
            if (!responded)
            {
                responded = true;
                if (ConnectionResponse != null)
                    ConnectionResponse(ConnectionStatusEnum.CouldNotConnect);
            }
            else if (me != null && ConnectionSevered != null)
            {
                ConnectionSevered();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Setting closing before closing the socket means the reader's resulting exception is
            // not reported.
            closing = true;
            if (connection != null)
                connection.Close();
            if (disposing)
            {
                // Reset stops the notifier's fading, which would otherwise go on after it is gone.
                notifier.Reset(this);
                notifier.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Showing loads the notifier; it stays hidden until a notification fades it in.
            notifier.Show();
            notifier.Hide();
        }

        #endregion

        #region Message handling

        /// <summary>
        /// Messages posted before a loss or Dispose are dropped once closing is set. The Messages.
        /// qualifier is needed where this class's events share the type names. Any other type goes
        /// to OnGameMessage only while a board is open and is otherwise ignored.
        /// </summary>
        private void Dispatch(object message)
        {
            if (closing)
                return;
            if (message is AuthenticationDemand)
                OnAuthenticationDemand((AuthenticationDemand)message);
            else if (message is Messages.ConnectionResponse)
                OnConnectionResponse((Messages.ConnectionResponse)message);
            else if (message is Messages.PlayerConnected)
                OnPlayerConnected((Messages.PlayerConnected)message);
            else if (message is Messages.PlayerDisconnected)
                OnPlayerDisconnected((Messages.PlayerDisconnected)message);
            else if (message is PlayerRecord)
                OnPlayerRecord((PlayerRecord)message);
            else if (message is ChatMessage)
                OnChatMessage((ChatMessage)message);
            else if (message is Messages.PrivateMessage)
                OnPrivateMessage((Messages.PrivateMessage)message);
            else if (message is ServerMessage)
                AddChat(((ServerMessage)message).Text, ChatMessageType.Server);
            else if (message is LobbySettings)
                OnLobbySettings((LobbySettings)message);
            else if (message is LobbyAction)
                OnLobbyAction((LobbyAction)message);
            else if (message is PlayerSitRequest)
                OnPlayerSat((PlayerSitRequest)message);
            else if (board != null)
                OnGameMessage(message);
        }

        private void OnAuthenticationDemand(AuthenticationDemand message)
        {
            if (AuthenticationDemanded != null)
                AuthenticationDemanded(message.Salt, message.Random);
        }

        private void OnConnectionResponse(Messages.ConnectionResponse message)
        {
            responded = true;
            if (message.Status == ConnectionStatusEnum.Success)
            {
                // A successful response needs this client's own PlayerConnected to have arrived
                // first; otherwise the indexer throws KeyNotFoundException.
                me = players[message.PlayerId];
                playerList.Me = me;
                chatSendBox.Admin = me.IsAdmin;
                Text = "Tempest - " + me.Name;
            }
            // The event fires for both success and failure, after me is set on success.
            if (ConnectionResponse != null)
                ConnectionResponse(message.Status);
        }

        /// <summary>
        /// Builds the Player with its records and adds it to both the dictionary and the list. A
        /// repeated PlayerId replaces the dictionary entry and adds another list item.
        /// </summary>
        private void OnPlayerConnected(Messages.PlayerConnected message)
        {
            Player player = new Player(message.PlayerId, message.Name, message.IsAdmin);
            foreach (PlayerRecord record in message.Records)
                player.SetRecord(record);
            players[player.PlayerId] = player;
            playerList.Items.Add(player);
            playerList.ForceSort();
            // Players already online when this client logs in arrive before the login answer and
            // raise no notification.
            if (me != null && PlayerConnected != null)
                PlayerConnected(player);
        }

        /// <summary>
        /// Unknown ids are ignored. The player is removed from its lobby before being forgotten, so
        /// a table the player sat at drops them as well.
        /// </summary>
        private void OnPlayerDisconnected(Messages.PlayerDisconnected message)
        {
            Player player;
            if (!players.TryGetValue(message.PlayerId, out player))
                return;
            if (player.Lobby != null)
                player.Lobby.RemovePlayer(player);
            players.Remove(player.PlayerId);
            playerList.Items.Remove(player);
            if (PlayerDisconnected != null)
                PlayerDisconnected(player);
        }

        private void OnPlayerRecord(PlayerRecord record)
        {
            Player player;
            if (!players.TryGetValue(record.PlayerId, out player))
                return;
            player.SetRecord(record);
            // The player list is told about the new rating and then repainted.
            playerList.PlayerRatingUpdated(player);
            playerList.Invalidate();
        }

        /// <summary>
        /// Messages from unknown or ignored senders are dropped. The style is chosen in order: own
        /// messages first, then lobby, then global. For example, a lobby message from this client
        /// is shown as Mine.
        /// </summary>
        private void OnChatMessage(ChatMessage message)
        {
            Player sender;
            if (!players.TryGetValue(message.PlayerId, out sender) || sender.IsIgnored)
                return;
            ChatMessageType type = sender == me ? ChatMessageType.Mine
                : message.ToLobby ? ChatMessageType.Lobby : ChatMessageType.Global;
            AddChat(sender.Name + ": " + message.Text, type);
        }

        /// <summary>
        /// The sender is matched by name, case-insensitively. A name with no known player is still
        /// shown, because only a known, ignored sender is filtered.
        /// </summary>
        private void OnPrivateMessage(Messages.PrivateMessage message)
        {
            Player sender = FindPlayer(message.Name);
            if (sender != null && sender.IsIgnored)
                return;
            AddChat("<" + message.Name + " whispers> " + message.Text, ChatMessageType.Private);
            if (PrivateMessageReceived != null)
                PrivateMessageReceived(message.Name, message.Text);
        }

        /// <summary>
        /// The first settings for an id create the lobby and stop there. Later settings update it
        /// in place. If the updated lobby is the joined table, its board is rebuilt when the game
        /// type changed, and the control is unreadied because the terms changed.
        /// </summary>
        private void OnLobbySettings(LobbySettings settings)
        {
            Lobby lobby;
            if (!lobbies.TryGetValue(settings.LobbyId, out lobby))
            {
                lobby = new Lobby(settings.LobbyId, settings.GameType);
                // Handlers are attached before ChangeSettings, so any update it raises reaches the
                // lobby view.
                lobby.LobbyUpdated += new LobbyUpdatedDelegate(lobby_LobbyUpdated);
                lobby.LobbyAbandoned += new LobbyUpdatedDelegate(lobby_LobbyAbandoned);
                lobbies.Add(lobby.LobbyId, lobby);
                lobby.ChangeSettings(settings);
                // The table this client asked for is not announced to its own creator.
                if (me != null && !creatingLobby && LobbyCreated != null)
                    LobbyCreated(lobby);
                creatingLobby = false;
                return;
            }
            GameType oldType = lobby.GameType;
            lobby.ChangeSettings(settings);
            if (board != null && board.Lobby == lobby)
            {
                if (oldType != lobby.GameType)
                    OpenBoard(lobby);
                boardControl.Unready();
                boardControl.UpdateUI();
            }
        }

        /// <summary>
        /// Finds the table and the player a message names; false when either is unknown.
        /// </summary>
        private bool Find(int lobbyId, int playerId, out Lobby lobby, out Player player)
        {
            // player is assigned first because the && may skip the second lookup, and an out
            // parameter must be set on every path.
            player = null;
            return lobbies.TryGetValue(lobbyId, out lobby) && players.TryGetValue(playerId, out player);
        }

        /// <summary>
        /// Actions naming an unknown lobby or player are ignored. Action types without a case here
        /// change nothing but the player list repaint.
        /// </summary>
        private void OnLobbyAction(LobbyAction action)
        {
            Lobby lobby;
            Player player;
            if (!Find(action.LobbyId, action.PlayerId, out lobby, out player))
                return;
            switch (action.Action)
            {
                case LobbyActionType.Join:
                    lobby.AddPlayer(player);
                    // Joining opens the board only for this client. Another player's arrival
                    // notifies only a host already seated at that table.
                    if (player == me)
                    {
                        playerList.CurrentLobby = lobby;
                        OpenBoard(lobby);
                    }
                    else if (me != null && me.Lobby == lobby && me.IsHost && PlayerJoinedMyLobby != null)
                    {
                        PlayerJoinedMyLobby(player);
                    }
                    playerList.ForceSort();
                    break;
                case LobbyActionType.Leave:
                    lobby.RemovePlayer(player);
                    if (player == me)
                    {
                        playerList.CurrentLobby = null;
                        CloseBoard();
                    }
                    playerList.ForceSort();
                    break;
                case LobbyActionType.Ready:
                case LobbyActionType.Unready:
                    // A single case covers both actions; the flag is true only for Ready.
                    player.IsReady = action.Action == LobbyActionType.Ready;
                    lobby.ForceUpdate();
                    break;
                case LobbyActionType.NewHost:
                    lobby.OnNewHost(player.PlayerId);
                    lobby.ForceUpdate();
                    break;
                case LobbyActionType.Invited:
                    // The invitation is addressed to this client, so the flag goes on the lobby
                    // itself rather than on the player.
                    lobby.IsInvited = true;
                    lobby.ForceUpdate();
                    break;
            }
            playerList.Invalidate();
        }

        private void OnPlayerSat(PlayerSitRequest message)
        {
            Lobby lobby;
            Player player;
            if (!Find(message.LobbyId, message.PlayerId, out lobby, out player))
                return;
            // A negative position means standing up, matching the -1 that OpenBoard's StandRequest
            // sends. For example, position 2 seats the player at 2, and -1 makes them stand.
            if (message.Position >= 0)
                lobby.PlayerSat(player, message.Position);
            else
                lobby.PlayerStood(player);
        }

        private void lobby_LobbyUpdated(Lobby lobby)
        {
            lobbyView.UpdateLobby(lobby);
            // The board is refreshed only when the updated lobby is the one this client has
            // joined.
            if (board != null && board.Lobby == lobby)
                boardControl.UpdateUI();
        }

        /// <summary>
        /// Forgets the lobby and removes it from the lobby view.
        /// </summary>
        private void lobby_LobbyAbandoned(Lobby lobby)
        {
            lobbies.Remove(lobby.LobbyId);
            lobbyView.RemoveLobby(lobby);
        }

        /// <summary>
        /// Hands the game's messages to the board of the table this client has joined.
        /// </summary>
        private void OnGameMessage(object message)
        {
            // A new game clears the ready flag of every player at the table before the control
            // handles the start.
            if (message is GameStarted)
            {
                foreach (Player player in board.Lobby.Players)
                    player.IsReady = false;
                boardControl.OnGameStarted((GameStarted)message);
            }
            else if (message is GameStatus)
            {
                GameStatus status = (GameStatus)message;
                boardControl.OnGameStatus(status);
                if (status.GameOver)
                {
                    // The result line lists only players this client still knows. For example,
                    // with three statuses and one unknown player, two "name: result" entries are
                    // joined by ", ".
                    List<string> results = new List<string>();
                    foreach (PlayerStatus playerStatus in status.Status)
                    {
                        Player player;
                        if (players.TryGetValue(playerStatus.PlayerId, out player))
                            results.Add(player.Name + ": " + Util.GetResultString(playerStatus.Status));
                    }
                    AddChat("Game over. " + string.Join(", ", results.ToArray()), ChatMessageType.Game);
                    boardControl.UpdateUI();
                }
            }
            else if (message is PieceMoved)
                board.UpdatePiece((PieceMoved)message);
            else if (message is PieceInDanger)
                board.UpdatePiece((PieceInDanger)message);
            else if (message is PieceCaptured)
                board.UpdatePiece((PieceCaptured)message);
            else if (message is PiecePlaced)
                board.UpdatePiece((PiecePlaced)message);
            else if (message is PieceInHand)
                board.UpdatePiece((PieceInHand)message);
            else if (message is PieceStatus)
                board.UpdatePiece((PieceStatus)message);
            // Every message routed here repaints the board, including types matched by no branch.
            boardControl.Invalidate();
        }

        #endregion

        #region Tables and boards

        /// <summary>
        /// Any open board is closed first, so tablePanel holds at most one board control. The sit
        /// and stand lambdas capture this lobby. The other requests go through SendLobbyAction,
        /// which uses me.Lobby.
        /// </summary>
        private void OpenBoard(Lobby lobby)
        {
            CloseBoard();
            board = boardFactory.Create(lobby.GameType, lobby);
            boardControl = boardControlFactory.Create(lobby.GameType, board);
            boardControl.PieceMoveRequested += new PieceMoveRequestDelegate((control, request) => Send(request));
            boardControl.PiecePlaceRequested += new PiecePlaceRequestDelegate(boardControl_PiecePlaceRequested);
            boardControl.ReadyStateChanged += new ReadyStateChangedDelegate((control, ready) =>
                SendLobbyAction(ready ? LobbyActionType.Ready : LobbyActionType.Unready, me.PlayerId));
            boardControl.SitRequest += new SitRequestDelegate((control, position) =>
                Send(new PlayerSitRequest { LobbyId = lobby.LobbyId, PlayerId = me.PlayerId, Position = position }));
            boardControl.StandRequest += new StandRequestDelegate(control =>
                Send(new PlayerSitRequest { LobbyId = lobby.LobbyId, PlayerId = me.PlayerId, Position = -1 }));
            boardControl.LeaveRequest += new LeaveRequestDelegate(control => SendLobbyAction(LobbyActionType.Leave, me.PlayerId));
            boardControl.ResignRequest += new ResignRequestDelegate(control => SendLobbyAction(LobbyActionType.Resign, me.PlayerId));
            boardControl.DrawRequest += new DrawRequestDelegate((control, draw) =>
                SendLobbyAction(draw ? LobbyActionType.OfferDraw : LobbyActionType.WithdrawDraw, me.PlayerId));
            boardControl.SettingsPressed += new SettingsPressedDelegate(boardControl_SettingsPressed);
            // The lobby list is hidden while a board is shown and shown again by CloseBoard.
            lobbyPanel.Visible = false;
            tablePanel.Controls.Add(boardControl);
        }

        /// <summary>
        /// Removes and disposes the control and clears both references. Calling it with no board
        /// open does nothing.
        /// </summary>
        private void CloseBoard()
        {
            if (boardControl == null)
                return;
            tablePanel.Controls.Remove(boardControl);
            boardControl.Dispose();
            boardControl = null;
            board = null;
            lobbyPanel.Visible = true;
        }

        private void boardControl_PiecePlaceRequested(BoardControl control, PlaceRequest request)
        {
            // The control's request does not carry the table, so the id is filled in here before
            // sending.
            request.LobbyId = board.LobbyId;
            Send(request);
        }

        private void boardControl_SettingsPressed(BoardControl control)
        {
            // Non-hosts may view the settings, but only a host sends changes. IsHost is checked
            // again after the dialog, because messages keep being dispatched while it is modal and
            // can change the host.
            using (NewGameForm form = new NewGameForm(board, me.IsHost))
            {
                if (form.ShowDialog(this) == DialogResult.OK && me.IsHost)
                    Send(CreateSettings(form, board.LobbyId));
            }
        }

        /// <summary>
        /// A lobby id of -1 is used for a new table; other ids change an existing one.
        /// </summary>
        private static LobbySettings CreateSettings(NewGameForm form, int lobbyId)
        {
            return new LobbySettings
            {
                LobbyId = lobbyId,
                GameType = form.GameType,
                TeamConfiguration = form.TeamConfiguration,
                MillisecondsPerSquare = form.MoveSpeed,
                MillisecondsForWait = form.MoveDelay,
                IsRated = form.Rated,
                IsPrivate = form.Private
            };
        }

        private void newTableButton_Click(object sender, EventArgs e)
        {
            using (NewGameForm form = new NewGameForm())
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                // The flag is set only when the dialog is confirmed, just before the settings are
                // sent.
                creatingLobby = true;
                Send(CreateSettings(form, -1));
            }
        }

        private void joinTableButton_Click(object sender, EventArgs e)
        {
            // Does nothing when no table is selected.
            Lobby lobby = lobbyView.GetSelectedLobby();
            if (lobby != null)
                Send(new LobbyAction { LobbyId = lobby.LobbyId, PlayerId = me.PlayerId, Action = LobbyActionType.Join });
        }

        /// <summary>
        /// Sends nothing while this client sits at no table. The lobby id is always this client's
        /// own table, even when playerId names another player, as with Invite and Kick.
        /// </summary>
        private void SendLobbyAction(LobbyActionType action, int playerId)
        {
            if (me.Lobby != null)
                Send(new LobbyAction { LobbyId = me.Lobby.LobbyId, PlayerId = playerId, Action = action });
        }

        #endregion

        #region Players and chat

        /// <summary>
        /// Scans every player and returns the first whose name matches ignoring case, or null.
        /// </summary>
        private Player FindPlayer(string name)
        {
            foreach (Player player in players.Values)
            {
                if (string.Equals(player.Name, name, StringComparison.OrdinalIgnoreCase))
                    return player;
            }
            return null;
        }

        /// <summary>
        /// Reports an unknown name in the chat instead of failing.
        /// </summary>
        private void SetIgnored(string name, bool ignored)
        {
            Player player = FindPlayer(name);
            if (player == null)
                AddChat("There is no player named " + name + ".", ChatMessageType.System);
            else
                SetIgnored(player, ignored);
        }

        /// <summary>
        /// Ignoring is local only: it sets the flag the chat handlers check and sends nothing to
        /// the server.
        /// </summary>
        private void SetIgnored(Player player, bool ignored)
        {
            player.IsIgnored = ignored;
            playerList.Invalidate();
            AddChat(player.Name + (ignored ? " is now ignored." : " is no longer ignored."), ChatMessageType.System);
        }

        private void SendAdminCommand(AdminCommandType command, string argument)
        {
            Send(new AdminCommand { Command = command, Argument = argument });
        }

        private void chatSendBox_PrivateMessage(string target, string content)
        {
            Send(new Messages.PrivateMessage { Name = target, Text = content });
            // Private messages are echoed locally in the Mine style at send time.
            AddChat("<to " + target + "> " + content, ChatMessageType.Mine);
        }

        private void chatSendBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                chatSendBox.ProcessMessage();
                // Suppressing the key keeps Return from reaching the text box after the message
                // has been processed.
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        private void playerList_PrivateMessage(Player player)
        {
            // Prefills the whisper command with the player's name and puts the caret after it,
            // ready for the message.
            chatSendBox.Text = "/w " + player.Name + " ";
            chatSendBox.Focus();
            chatSendBox.SelectionStart = chatSendBox.TextLength;
        }

        private void playerList_FollowPlayer(Player player)
        {
            // Joins the followed player's table only if they sit at one other than this client's.
            if (player.Lobby != null && player.Lobby != me.Lobby)
                Send(new LobbyAction { LobbyId = player.Lobby.LobbyId, PlayerId = me.PlayerId, Action = LobbyActionType.Join });
        }

        private void gameTypeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switches the rating type the player list shows; see the ordering rule on the combo
            // items.
            playerList.GameTypeDisplay = (GameType)gameTypeBox.SelectedIndex;
            playerList.Invalidate();
        }

        #endregion
    }
}
