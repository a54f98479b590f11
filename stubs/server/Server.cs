// Stand-in for the game server. It keeps accounts (from accounts.xml), players, chat, tables and
// games in memory and answers the client's messages; it knows no chess move rules: a piece may go
// to any square of its board, and captures happen when it arrives on another player's piece.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using Tempest.Messages;

namespace Tempest.Server
{
    public class Server
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Connection> connections = new List<Connection>();
        private readonly Dictionary<int, Table> tables = new Dictionary<int, Table>();
        private readonly HashSet<string> banned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> muted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string welcome = "Welcome to Tempest!";
        private int nextPlayerId = 1, nextLobbyId = 1;
        private TcpListener listener;
        private Timer clock;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 6112;
            string accountsFile = args.Length > 1 ? args[1]
                : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.xml");
            new Server(accountsFile).Start(port);
            Console.WriteLine("Tempest stand-in server listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(string accountsFile)
        {
            XmlDocument file = new XmlDocument();
            file.Load(accountsFile);
            foreach (XmlElement element in file.GetElementsByTagName("account"))
            {
                Account account = new Account { Name = element.GetAttribute("name"), Password = element.GetAttribute("password"), IsAdmin = element.GetAttribute("admin") == "true" };
                foreach (GameType type in Enum.GetValues(typeof(GameType)))
                    account.Records[type] = new PlayerRecord { GameType = type, Rating = Ratings.DefaultRating };
                foreach (XmlElement record in element.GetElementsByTagName("record"))
                {
                    GameType type = (GameType)Enum.Parse(typeof(GameType), record.GetAttribute("mode"));
                    account.Records[type] = new PlayerRecord
                    {
                        GameType = type,
                        Wins = int.Parse(record.GetAttribute("wins")),
                        Losses = int.Parse(record.GetAttribute("losses")),
                        Draws = int.Parse(record.GetAttribute("draws")),
                        Rating = double.Parse(record.GetAttribute("rating"), System.Globalization.CultureInfo.InvariantCulture)
                    };
                }
                accounts[account.Name] = account;
            }
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            clock = new Timer(state => { lock (sync) foreach (Table table in tables.Values.ToList()) if (table.Game != null) Advance(table); }, null, 10, 10);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            clock.Dispose();
            lock (sync)
                foreach (Connection connection in connections.ToList())
                    connection.Client.Close();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Connection connection = new Connection(listener.AcceptTcpClient());
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(Connection connection)
        {
            try
            {
                while (true)
                {
                    object message = connection.Formatter.Deserialize(connection.Stream);
                    lock (sync)
                        Handle(connection, message);
                }
            }
            catch (Exception)
            {
                lock (sync)
                    Disconnect(connection);
            }
        }

        #region Login

        private void Handle(Connection connection, object message)
        {
            if (message is ConnectionRequest)
            {
                ConnectionRequest request = (ConnectionRequest)message;
                if (request.NetworkVersion != Util.NETWORK_VERSION)
                {
                    Refuse(connection, ConnectionStatusEnum.WrongVersion);
                    return;
                }
                connection.Name = request.Name;
                Account account;
                connection.Salt = accounts.TryGetValue(request.Name, out account) ? account.Salt : RandomBytes();
                connection.Random = RandomBytes();
                connection.Send(new AuthenticationDemand { Salt = connection.Salt, Random = connection.Random });
            }
            else if (message is AuthenticationReply)
                Authenticate(connection, ((AuthenticationReply)message).Hash);
            else if (connection.Account != null)
                HandlePlayer(connection, message);
        }

        private void Authenticate(Connection connection, string hash)
        {
            Account account;
            if (connection.Name == null || !accounts.TryGetValue(connection.Name, out account) || banned.Contains(account.Name))
            {
                Refuse(connection, ConnectionStatusEnum.BadPassword);
                return;
            }
            byte[] salted = Util.BuildSaltedPasswordHash(connection.Salt, Util.GetHash(Util.GetBytes(account.Password)));
            if (Util.BuildFinalPasswordHashString(connection.Random, salted) != hash)
            {
                Refuse(connection, ConnectionStatusEnum.BadPassword);
                return;
            }
            if (connections.Any(c => c.Account == account))
            {
                Refuse(connection, ConnectionStatusEnum.AlreadyLoggedIn);
                return;
            }
            connection.Account = account;
            connection.PlayerId = nextPlayerId++;
            // Everyone online, this player included, and every table come before the answer.
            connections.Add(connection);
            foreach (Connection other in connections)
                connection.Send(PlayerInfo(other));
            foreach (Table table in tables.Values)
            {
                connection.Send(table.Settings);
                connection.Send(new LobbyAction { LobbyId = table.Id, PlayerId = table.HostId, Action = LobbyActionType.NewHost });
                foreach (Connection member in table.Members)
                {
                    connection.Send(new LobbyAction { LobbyId = table.Id, PlayerId = member.PlayerId, Action = LobbyActionType.Join });
                    if (member.Position >= 0)
                        connection.Send(new PlayerSitRequest { LobbyId = table.Id, PlayerId = member.PlayerId, Position = member.Position });
                    if (member.Ready)
                        connection.Send(new LobbyAction { LobbyId = table.Id, PlayerId = member.PlayerId, Action = LobbyActionType.Ready });
                }
            }
            connection.Send(new ConnectionResponse { Status = ConnectionStatusEnum.Success, PlayerId = connection.PlayerId });
            connection.Send(new ServerMessage { Text = welcome });
            foreach (Connection other in connections)
                if (other != connection)
                    other.Send(PlayerInfo(connection));
        }

        private static void Refuse(Connection connection, ConnectionStatusEnum status)
        {
            connection.Send(new ConnectionResponse { Status = status });
            connection.Client.Close();
        }

        private static byte[] RandomBytes()
        {
            byte[] bytes = new byte[16];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
                generator.GetBytes(bytes);
            return bytes;
        }

        private static PlayerConnected PlayerInfo(Connection connection)
        {
            return new PlayerConnected
            {
                PlayerId = connection.PlayerId,
                Name = connection.Account.Name,
                IsAdmin = connection.Account.IsAdmin,
                Records = connection.Account.Records.Values.Select(r => Record(connection, r)).ToList()
            };
        }

        private static PlayerRecord Record(Connection connection, PlayerRecord record)
        {
            return new PlayerRecord { PlayerId = connection.PlayerId, GameType = record.GameType, Wins = record.Wins, Losses = record.Losses, Draws = record.Draws, Rating = record.Rating };
        }

        private void Disconnect(Connection connection)
        {
            if (!connections.Remove(connection))
                return;
            connection.Client.Close();
            if (connection.Table != null)
                Leave(connection);
            Broadcast(new PlayerDisconnected { PlayerId = connection.PlayerId });
        }

        private void Broadcast(object message)
        {
            foreach (Connection connection in connections)
                connection.Send(message);
        }

        private Connection FindOnline(string name)
        {
            return connections.FirstOrDefault(c => string.Equals(c.Account.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Chat and administration

        private void HandlePlayer(Connection connection, object message)
        {
            if (message is ChatMessage)
                Chat(connection, ((ChatMessage)message).Text);
            else if (message is PrivateMessage)
                Whisper(connection, (PrivateMessage)message);
            else if (message is AdminCommand)
                Administer(connection, (AdminCommand)message);
            else if (message is LobbySettings)
                ChangeSettings(connection, (LobbySettings)message);
            else if (message is LobbyAction)
                Act(connection, (LobbyAction)message);
            else if (message is PlayerSitRequest)
                Sit(connection, ((PlayerSitRequest)message).Position);
            else if (message is PieceMoveRequest)
                Move(connection, (PieceMoveRequest)message);
            else if (message is PlaceRequest)
                Place(connection, (PlaceRequest)message);
        }

        private void Chat(Connection connection, string text)
        {
            if (muted.Contains(connection.Account.Name))
            {
                connection.Send(new ServerMessage { Text = "You are muted." });
                return;
            }
            bool toLobby = connection.Table != null;
            foreach (Connection other in toLobby ? connection.Table.Members : connections)
                other.Send(new ChatMessage { PlayerId = connection.PlayerId, Text = text, ToLobby = toLobby });
        }

        private void Whisper(Connection connection, PrivateMessage message)
        {
            Connection target = FindOnline(message.Name);
            if (muted.Contains(connection.Account.Name))
                connection.Send(new ServerMessage { Text = "You are muted." });
            else if (target == null)
                connection.Send(new ServerMessage { Text = "There is no player named " + message.Name + " online." });
            else
                target.Send(new PrivateMessage { Name = connection.Account.Name, Text = message.Text });
        }

        private void Administer(Connection connection, AdminCommand command)
        {
            if (!connection.Account.IsAdmin)
            {
                connection.Send(new ServerMessage { Text = "You are not an administrator." });
                return;
            }
            string name = command.Argument;
            switch (command.Command)
            {
                case AdminCommandType.Welcome:
                    welcome = command.Argument;
                    connection.Send(new ServerMessage { Text = "The welcome message is now: " + welcome });
                    return;
                case AdminCommandType.Broadcast:
                    Broadcast(new ServerMessage { Text = command.Argument });
                    return;
                case AdminCommandType.Ban:
                    banned.Add(name);
                    Connection target = FindOnline(name);
                    if (target != null)
                        Disconnect(target);
                    break;
                case AdminCommandType.Unban:
                    banned.Remove(name);
                    break;
                case AdminCommandType.Mute:
                    muted.Add(name);
                    break;
                case AdminCommandType.Unmute:
                    muted.Remove(name);
                    break;
            }
            connection.Send(new ServerMessage { Text = command.Command + ": " + name });
        }

        #endregion

        #region Tables

        private static int MaxPlayers(GameType type)
        {
            return type == GameType.Standard || type == GameType.StandardFourWay || type == GameType.Crazyhouse ? 2 : 4;
        }

        private void ChangeSettings(Connection connection, LobbySettings settings)
        {
            if (settings.LobbyId == -1)
            {
                Table table = new Table { Id = nextLobbyId++, HostId = connection.PlayerId };
                settings.LobbyId = table.Id;
                table.Settings = settings;
                tables.Add(table.Id, table);
                Broadcast(settings);
                Broadcast(new LobbyAction { LobbyId = table.Id, PlayerId = connection.PlayerId, Action = LobbyActionType.NewHost });
                Join(connection, table);
                return;
            }
            Table current = connection.Table;
            if (current == null || current.Id != settings.LobbyId || current.HostId != connection.PlayerId || current.Game != null)
                return;
            current.Settings = settings;
            Broadcast(settings);
            foreach (Connection member in current.Members)
            {
                member.Ready = false;
                if (member.Position >= MaxPlayers(settings.GameType))
                    Stand(member);
            }
        }

        private void Act(Connection connection, LobbyAction action)
        {
            Table table;
            tables.TryGetValue(action.LobbyId, out table);
            Connection target = connections.FirstOrDefault(c => c.PlayerId == action.PlayerId);
            switch (action.Action)
            {
                case LobbyActionType.Join:
                    if (table == null || table == connection.Table)
                        return;
                    if (table.Settings.IsPrivate && !table.Invited.Contains(connection.PlayerId))
                        connection.Send(new ServerMessage { Text = "That table is private; you need an invitation to join it." });
                    else
                        Join(connection, table);
                    return;
            }
            if (table == null || connection.Table != table)
                return;
            Game game = table.Game;
            bool playing = game != null && game.InPlay(connection);
            switch (action.Action)
            {
                case LobbyActionType.Leave:
                    Leave(connection);
                    break;
                case LobbyActionType.Ready:
                case LobbyActionType.Unready:
                    if (connection.Position < 0 || game != null)
                        return;
                    connection.Ready = action.Action == LobbyActionType.Ready;
                    Broadcast(new LobbyAction { LobbyId = table.Id, PlayerId = connection.PlayerId, Action = action.Action });
                    if (table.Members.Count(m => m.Position >= 0 && m.Ready) == MaxPlayers(table.Settings.GameType))
                        StartGame(table);
                    break;
                case LobbyActionType.Resign:
                    if (playing)
                        PutOut(table, connection.Position, PlayerResult.Resign);
                    break;
                case LobbyActionType.OfferDraw:
                case LobbyActionType.WithdrawDraw:
                    if (!playing)
                        return;
                    connection.DrawOffered = action.Action == LobbyActionType.OfferDraw;
                    if (table.Members.Where(game.InPlay).All(m => m.DrawOffered))
                        EndGame(table, seat => game.Out[seat] == PlayerResult.Okay ? PlayerResult.Draw : Lost(game, seat));
                    break;
                case LobbyActionType.Invite:
                case LobbyActionType.Kick:
                    if (target == null || (table.HostId != connection.PlayerId && !connection.Account.IsAdmin))
                        return;
                    if (action.Action == LobbyActionType.Invite)
                    {
                        table.Invited.Add(target.PlayerId);
                        target.Send(new LobbyAction { LobbyId = table.Id, PlayerId = target.PlayerId, Action = LobbyActionType.Invited });
                        target.Send(new ServerMessage { Text = connection.Account.Name + " invited you to a " + Util.GetGameTypeName(table.Settings.GameType) + " table." });
                    }
                    else if (target.Table == table)
                    {
                        Leave(target);
                        target.Send(new ServerMessage { Text = "You were kicked from the table." });
                    }
                    break;
            }
        }

        private void Join(Connection connection, Table table)
        {
            if (connection.Table != null)
                Leave(connection);
            connection.Table = table;
            table.Members.Add(connection);
            Broadcast(new LobbyAction { LobbyId = table.Id, PlayerId = connection.PlayerId, Action = LobbyActionType.Join });
            if (table.Game != null)
                SendGame(connection, table);
        }

        private void Leave(Connection connection)
        {
            Table table = connection.Table;
            if (connection.Position >= 0)
                Stand(connection);
            table.Members.Remove(connection);
            connection.Table = null;
            Broadcast(new LobbyAction { LobbyId = table.Id, PlayerId = connection.PlayerId, Action = LobbyActionType.Leave });
            if (table.Members.Count == 0)
            {
                tables.Remove(table.Id);
            }
            else if (table.HostId == connection.PlayerId)
            {
                table.HostId = table.Members[0].PlayerId;
                Broadcast(new LobbyAction { LobbyId = table.Id, PlayerId = table.HostId, Action = LobbyActionType.NewHost });
            }
        }

        private void Sit(Connection connection, int position)
        {
            Table table = connection.Table;
            if (table == null)
                return;
            if (position < 0)
            {
                if (connection.Position >= 0)
                    Stand(connection);
                return;
            }
            if (table.Game != null || connection.Position >= 0 || position >= MaxPlayers(table.Settings.GameType)
                || table.Members.Any(m => m.Position == position))
                return;
            connection.Position = position;
            Broadcast(new PlayerSitRequest { LobbyId = table.Id, PlayerId = connection.PlayerId, Position = position });
        }

        /// <summary>
        /// A seated player who stands, leaves or disconnects during a game aborts it.
        /// </summary>
        private void Stand(Connection connection)
        {
            Table table = connection.Table;
            if (table.Game != null)
                EndGame(table, seat => PlayerResult.Aborted);
            connection.Position = -1;
            connection.Ready = false;
            Broadcast(new PlayerSitRequest { LobbyId = table.Id, PlayerId = connection.PlayerId, Position = -1 });
        }

        #endregion

        #region Games

        private void StartGame(Table table)
        {
            Game game = new Game(table.Settings);
            table.Game = game;
            foreach (Connection member in table.Members)
            {
                member.Ready = false;
                member.DrawOffered = false;
                if (member.Position >= 0)
                    game.Seats[member.Position] = member;
            }
            Send(table, new GameStarted { LobbyId = table.Id, StartTime = 0 });
        }

        private static void Send(Table table, object message)
        {
            foreach (Connection member in table.Members)
                member.Send(message);
        }

        /// <summary>
        /// Shows a game under way to a player who joins: its clock, every piece and every reserve.
        /// </summary>
        private static void SendGame(Connection connection, Table table)
        {
            Game game = table.Game;
            long now = game.Now;
            connection.Send(new GameStarted { LobbyId = table.Id, StartTime = now });
            foreach (GamePiece piece in game.Pieces.Values.Where(p => p.Alive))
            {
                connection.Send(new PieceStatus
                {
                    LobbyId = table.Id, PieceId = piece.Id, Player = piece.Player, Type = piece.Type, X = piece.X, Y = piece.Y,
                    TargetX = piece.Moving ? piece.TargetX : piece.X, TargetY = piece.Moving ? piece.TargetY : piece.Y,
                    IsAlive = true, IsMoving = piece.Moving, MoveStartingTime = piece.MoveStart, MoveDelayStart = piece.DelayStart,
                    MoveDelayDuration = piece.ReadyTime - piece.DelayStart, CaptureTime = piece.CaptureTime, AttackerPieceId = piece.AttackerId
                });
            }
            foreach (var stack in game.Reserve.GroupBy(p => new { p.Player, p.Type }))
                connection.Send(new PieceInHand { LobbyId = table.Id, Player = stack.Key.Player, Type = stack.Key.Type, Count = stack.Count() });
            if (game.Out.Any(result => result != PlayerResult.Okay))
                connection.Send(Status(table, false, seat => game.Out[seat]));
        }

        private void Move(Connection connection, PieceMoveRequest request)
        {
            Table table = connection.Table;
            Game game = table == null ? null : table.Game;
            if (game == null || !game.InPlay(connection))
                return;
            long now = game.Now;
            GamePiece piece;
            if (!game.Pieces.TryGetValue(request.PieceId, out piece) || !piece.Alive || piece.Player != connection.Position
                || piece.Moving || piece.ReadyTime > now || !game.OnBoard(piece.Player, request.TargetX, request.TargetY)
                || (piece.X == request.TargetX && piece.Y == request.TargetY))
                return;
            GamePiece standing = game.StandingAt(request.TargetX, request.TargetY);
            if (standing != null && standing.Player == piece.Player)
                return;
            int squares = Math.Max(Math.Abs(request.TargetX - piece.X), Math.Abs(request.TargetY - piece.Y));
            piece.Moving = true;
            piece.CaptureTime = 0;
            piece.TargetX = request.TargetX;
            piece.TargetY = request.TargetY;
            piece.MoveStart = now;
            piece.DelayStart = now + squares * table.Settings.MillisecondsPerSquare;
            piece.ReadyTime = piece.DelayStart + table.Settings.MillisecondsForWait;
            Send(table, new PieceMoved { LobbyId = table.Id, PieceId = piece.Id, TargetX = piece.TargetX, TargetY = piece.TargetY, MoveStartingTime = now, MoveDuration = piece.DelayStart - now });
            if (standing != null)
                Endanger(table, standing);
        }

        private void Place(Connection connection, PlaceRequest request)
        {
            Table table = connection.Table;
            Game game = table == null ? null : table.Game;
            if (game == null || !game.InPlay(connection)
                || !game.OnBoard(connection.Position, request.TargetX, request.TargetY) || game.StandingAt(request.TargetX, request.TargetY) != null)
                return;
            GamePiece piece = game.Reserve.FirstOrDefault(p => p.Player == connection.Position && p.Type == request.Type);
            if (piece == null)
                return;
            long now = game.Now;
            game.Reserve.Remove(piece);
            piece.Alive = true;
            piece.X = piece.TargetX = request.TargetX;
            piece.Y = piece.TargetY = request.TargetY;
            piece.CaptureTime = 0;
            piece.DelayStart = piece.MoveStart = now;
            piece.ReadyTime = now + table.Settings.MillisecondsForWait + table.Settings.MillisecondsForWait / 2;
            Send(table, new PiecePlaced { LobbyId = table.Id, PieceId = piece.Id, Player = piece.Player, Type = piece.Type, X = piece.X, Y = piece.Y, PlaceTime = now });
            Endanger(table, piece);
        }

        /// <summary>
        /// Warns of the earliest arrival of another player's piece on a standing piece's square.
        /// </summary>
        private static void Endanger(Table table, GamePiece piece)
        {
            GamePiece attacker = table.Game.Pieces.Values
                .Where(p => p.Alive && p.Moving && p.Player != piece.Player && p.TargetX == piece.X && p.TargetY == piece.Y)
                .OrderBy(p => p.DelayStart).FirstOrDefault();
            if (attacker == null)
                return;
            piece.CaptureTime = attacker.DelayStart;
            piece.AttackerId = attacker.Id;
            Send(table, new PieceInDanger { LobbyId = table.Id, PieceId = piece.Id, AttackerPieceId = attacker.Id, CaptureTime = piece.CaptureTime });
        }

        /// <summary>
        /// Lands the pieces whose moves have ended: captures, promotions and the seats put out.
        /// </summary>
        private void Advance(Table table)
        {
            Game game = table.Game;
            long now = game.Now;
            foreach (GamePiece piece in game.Pieces.Values.Where(p => p.Alive && p.Moving && p.DelayStart <= now).OrderBy(p => p.DelayStart).ToList())
            {
                if (table.Game != game || !piece.Alive)
                    continue;
                GamePiece victim = game.StandingAt(piece.TargetX, piece.TargetY);
                piece.Moving = false;
                piece.X = piece.TargetX;
                piece.Y = piece.TargetY;
                if (piece.Type == PieceType.Pawn && game.IsFarEdge(piece.Player, piece.X, piece.Y))
                    piece.Type = PieceType.Queen;
                if (victim != null && victim.Player != piece.Player)
                {
                    victim.Alive = false;
                    victim.CaptureTime = 0;
                    Send(table, new PieceCaptured { LobbyId = table.Id, PieceId = victim.Id, AttackerPieceId = piece.Id });
                    if (victim.Type == PieceType.King)
                    {
                        PutOut(table, victim.Player, PlayerResult.Checkmate);
                        continue;
                    }
                    if (game.HasReserves)
                    {
                        victim.Player = game.Type == GameType.Bughouse ? (piece.Player + 2) % 4 : piece.Player;
                        victim.Type = victim.OriginalType;
                        game.Reserve.Add(victim);
                    }
                }
                Endanger(table, piece);
            }
        }

        private void PutOut(Table table, int seat, PlayerResult result)
        {
            Game game = table.Game;
            game.Out[seat] = result;
            foreach (GamePiece piece in game.Pieces.Values.Where(p => p.Player == seat))
                piece.Alive = false;
            game.Reserve.RemoveAll(p => p.Player == seat);
            HashSet<int> teamsDown = new HashSet<int>(Enumerable.Range(0, game.Out.Length).Where(s => game.Out[s] != PlayerResult.Okay).Select(game.Team));
            if (teamsDown.Count >= game.TeamCount - 1)
                EndGame(table, s => teamsDown.Contains(game.Team(s)) ? Lost(game, s) : PlayerResult.Win);
            else
                Send(table, Status(table, false, s => game.Out[s]));
        }

        /// <summary>
        /// The final result of a seat whose side lost: Resign where it resigned, else Loss.
        /// </summary>
        private static PlayerResult Lost(Game game, int seat)
        {
            return game.Out[seat] == PlayerResult.Resign ? PlayerResult.Resign : PlayerResult.Loss;
        }

        private static GameStatus Status(Table table, bool gameOver, Func<int, PlayerResult> result)
        {
            Game game = table.Game;
            return new GameStatus
            {
                LobbyId = table.Id,
                GameOver = gameOver,
                Status = Enumerable.Range(0, game.Seats.Length).Select(s => new PlayerStatus { PlayerId = game.Seats[s].PlayerId, Status = result(s) }).ToList()
            };
        }

        /// <summary>
        /// Ends the game with each seat's result and, at a rated table, rates the seated players.
        /// </summary>
        private void EndGame(Table table, Func<int, PlayerResult> result)
        {
            Game game = table.Game;
            GameStatus status = Status(table, true, result);
            table.Game = null;
            Send(table, status);
            if (!table.Settings.IsRated || status.Status.Any(s => s.Status == PlayerResult.Aborted))
                return;
            Ratings.PlayerRatingChangeState[] states = Enumerable.Range(0, game.Seats.Length).Select(s =>
            {
                PlayerRecord record = game.Seats[s].Account.Records[game.Type];
                return new Ratings.PlayerRatingChangeState
                {
                    Rating = record.Rating,
                    Team = game.Team(s),
                    TotalGames = record.Wins + record.Losses + record.Draws,
                    Result = Ratings.GetWinLossDraw(status.Status[s].Status)
                };
            }).ToArray();
            double[] changes = Ratings.ComputeRatingChanges(states);
            for (int s = 0; s < states.Length; s++)
            {
                PlayerRecord record = game.Seats[s].Account.Records[game.Type];
                record.Rating += changes[s];
                if (states[s].Result == Ratings.WinLossDraw.Win) record.Wins++;
                else if (states[s].Result == Ratings.WinLossDraw.Loss) record.Losses++;
                else if (states[s].Result == Ratings.WinLossDraw.Draw) record.Draws++;
                Broadcast(Record(game.Seats[s], record));
            }
        }

        #endregion
    }

    public class Account
    {
        public string Name;
        public string Password;
        public bool IsAdmin;
        public readonly byte[] Salt = Guid.NewGuid().ToByteArray();
        public readonly Dictionary<GameType, PlayerRecord> Records = new Dictionary<GameType, PlayerRecord>();
    }

    public class Connection
    {
        public readonly TcpClient Client;
        public readonly NetworkStream Stream;
        public readonly BinaryFormatter Formatter = new BinaryFormatter();
        public string Name;
        public byte[] Salt, Random;
        public Account Account;
        public int PlayerId;
        public Table Table;
        public int Position = -1;
        public bool Ready, DrawOffered;

        public Connection(TcpClient client)
        {
            Client = client;
            Stream = client.GetStream();
        }

        public void Send(object message)
        {
            try
            {
                Formatter.Serialize(Stream, message);
            }
            catch (Exception)
            {
                // The reading thread notices the closed connection.
            }
        }
    }

    public class Table
    {
        public int Id;
        public int HostId;
        public LobbySettings Settings;
        public readonly List<Connection> Members = new List<Connection>();
        public readonly HashSet<int> Invited = new HashSet<int>();
        public Game Game;
    }

    public class GamePiece
    {
        public int Id, Player, X, Y, TargetX, TargetY;
        public int AttackerId = -1;
        public PieceType Type, OriginalType;
        public bool Alive = true, Moving;
        // The move starts at MoveStart, arrives at DelayStart and may move again from ReadyTime.
        public long MoveStart, DelayStart, ReadyTime, CaptureTime;
    }

    public class Game
    {
        public readonly GameType Type;
        public readonly int TeamConfiguration;
        public readonly Connection[] Seats;
        public readonly PlayerResult[] Out;
        public readonly Dictionary<int, GamePiece> Pieces = new Dictionary<int, GamePiece>();
        public readonly List<GamePiece> Reserve = new List<GamePiece>();
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private readonly int width, height;

        public Game(LobbySettings settings)
        {
            Type = settings.GameType;
            TeamConfiguration = settings.TeamConfiguration;
            bool fourWay = Type == GameType.FourPlayerStandard || Type == GameType.FourPlayerCrazyhouse;
            width = Type == GameType.Bughouse ? 16 : fourWay ? 12 : 8;
            height = fourWay ? 12 : 8;
            Seats = new Connection[fourWay || Type == GameType.Bughouse ? 4 : 2];
            Out = new PlayerResult[Seats.Length];
            foreach (BoardSetup.Piece setup in BoardSetup.GetSetup(Type))
                Pieces[setup.PieceId] = new GamePiece { Id = setup.PieceId, Player = setup.Player, Type = setup.PieceType, OriginalType = setup.PieceType, X = setup.X, Y = setup.Y, TargetX = setup.X, TargetY = setup.Y };
        }

        public long Now { get { return clock.ElapsedMilliseconds; } }

        public bool HasReserves
        {
            get { return Type == GameType.Crazyhouse || Type == GameType.FourPlayerCrazyhouse || Type == GameType.Bughouse; }
        }

        /// <summary>
        /// Whether the member holds a seat that is not out.
        /// </summary>
        public bool InPlay(Connection member)
        {
            return member.Position >= 0 && Out[member.Position] == PlayerResult.Okay;
        }

        public int TeamCount { get { return Seats.Length == 2 || Type == GameType.Bughouse || TeamConfiguration == 1 || TeamConfiguration == 2 ? 2 : 4; } }

        /// <summary>
        /// The seat's team, as the board controls number them.
        /// </summary>
        public int Team(int seat)
        {
            if (Type == GameType.Bughouse || (Seats.Length == 4 && TeamConfiguration == 1))
                return seat == 0 || seat == 2 ? 0 : 1;
            if (Seats.Length == 4 && TeamConfiguration == 2)
                return seat == 0 || seat == 3 ? 0 : 1;
            return seat;
        }

        /// <summary>
        /// Whether a square is on the board, and in Bughouse on the seat's own half.
        /// </summary>
        public bool OnBoard(int seat, int x, int y)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return false;
            if (width == 12 && (x < 2 || x >= 10) && (y < 2 || y >= 10))
                return false;
            if (Type == GameType.Bughouse)
                return seat < 2 ? x < 8 : x >= 8;
            return true;
        }

        public bool IsFarEdge(int seat, int x, int y)
        {
            switch (Type == GameType.Bughouse ? seat % 2 : seat)
            {
                case 0: return y == height - 1;
                case 1: return y == 0;
                case 2: return x == width - 1;
                default: return x == 0;
            }
        }

        public GamePiece StandingAt(int x, int y)
        {
            return Pieces.Values.FirstOrDefault(p => p.Alive && !p.Moving && p.X == x && p.Y == y);
        }
    }
}
