/*
 * Serializable data classes and enums that the client and server send each other. The classes hold
 * only auto-properties and no logic, so all rules about their values sit with whoever fills or
 * reads them. Table-scoped messages carry a LobbyId that names their table. Piece messages name a
 * piece by PieceId and a square by an X and Y pair. The enums give the closed sets of values that
 * those messages carry.
 */
using System;
using System.Collections.Generic;

namespace Tempest.Messages
{
    // The order follows the New Table dialog, which casts its list index to this type.
    public enum GameType { Standard, StandardFourWay, FourPlayerStandard, Crazyhouse, FourPlayerCrazyhouse, Bughouse }

    /// <summary>
    /// Player is listed beside the six chess pieces, so any field typed PieceType can hold it,
    /// including those in PlaceRequest, PiecePlaced, PieceInHand and PieceStatus.
    /// </summary>
    public enum PieceType { Pawn, Knight, Bishop, Rook, Queen, King, Player }

    /// <summary>
    /// One list mixes states a player can be in during a game, such as Check, with outcomes such as
    /// Win or Timeout. PlayerStatus pairs one value with a player id.
    /// </summary>
    public enum PlayerResult { Okay, Alive, Check, Checkmate, Commoner, Win, Loss, Draw, Resign, Timeout, Abort, Aborted, Abandon }

    /// <summary>
    /// Carried as Status in ConnectionResponse, next to the PlayerId given to the connection.
    /// </summary>
    public enum ConnectionStatusEnum { Success, BadPassword, AlreadyLoggedIn, WrongVersion, CouldNotConnect }

    public enum AdminCommandType { Welcome, Broadcast, Ban, Unban, Mute, Unmute }

    /// <summary>
    /// The value carried in LobbyAction's Action field, which has no field of its own for a target
    /// beyond PlayerId.
    /// </summary>
    public enum LobbyActionType { Join, Leave, Ready, Unready, Resign, OfferDraw, WithdrawDraw, Invite, Kick, NewHost, Invited }

    // Client to server: the first message on a connection.
    [Serializable] public class ConnectionRequest { public string Name { get; set; } public int NetworkVersion { get; set; } }

    /// <summary>
    /// Salt and Random travel as raw bytes, while the answer in AuthenticationReply is a single
    /// string Hash.
    /// </summary>
    [Serializable] public class AuthenticationDemand { public byte[] Salt { get; set; } public byte[] Random { get; set; } }

    [Serializable] public class AuthenticationReply { public string Hash { get; set; } }

    [Serializable] public class ConnectionResponse { public ConnectionStatusEnum Status { get; set; } public int PlayerId { get; set; } }

    [Serializable]
    public class PlayerConnected
    {
        public int PlayerId { get; set; }
        public string Name { get; set; }
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Each PlayerRecord carries its own PlayerId and GameType, so this list can hold separate
        /// statistics for each kind of game.
        /// </summary>
        public List<PlayerRecord> Records { get; set; }
    }

    [Serializable] public class PlayerDisconnected { public int PlayerId { get; set; } }

    [Serializable]
    public class PlayerRecord
    {
        public int PlayerId { get; set; }
        public GameType GameType { get; set; }
        public int Wins { get; set; }
        public int Losses { get; set; }
        public int Draws { get; set; }
        /// <summary>
        /// Rating is a double, while the win, loss and draw counts are whole numbers.
        /// </summary>
        public double Rating { get; set; }
    }

    // Chat to everyone, or to the sender's table; the server fills in the sender and the scope.
    [Serializable] public class ChatMessage { public int PlayerId { get; set; } public string Text { get; set; } public bool ToLobby { get; set; } }

    // Client to server: Name is the recipient; server to client: Name is the sender.
    [Serializable] public class PrivateMessage { public string Name { get; set; } public string Text { get; set; } }

    // The welcome message, broadcasts and the server's notices.
    [Serializable] public class ServerMessage { public string Text { get; set; } }

    /// <summary>
    /// Argument is one string for every command type, so each command must take its input as text.
    /// </summary>
    [Serializable] public class AdminCommand { public AdminCommandType Command { get; set; } public string Argument { get; set; } }

    // Client to server with LobbyId -1 creates a table; otherwise it changes one. Server to client it
    // announces a table or its new settings.
    [Serializable]
    public class LobbySettings
    {
        public int LobbyId { get; set; }
        public GameType GameType { get; set; }
        public int TeamConfiguration { get; set; }
        public int MillisecondsPerSquare { get; set; }
        public int MillisecondsForWait { get; set; }
        public bool IsRated { get; set; }
        public bool IsPrivate { get; set; }
    }

    // Joining, leaving, ready marks, resigning, draw offers, invitations, kicks and the host.
    [Serializable] public class LobbyAction { public int LobbyId { get; set; } public int PlayerId { get; set; } public LobbyActionType Action { get; set; } }

    // A seat taken, or freed with Position -1.
    [Serializable] public class PlayerSitRequest { public int LobbyId { get; set; } public int PlayerId { get; set; } public int Position { get; set; } }

    [Serializable] public class GameStarted { public int LobbyId { get; set; } public long StartTime { get; set; } }

    [Serializable] public class PlayerStatus { public int PlayerId { get; set; } public PlayerResult Status { get; set; } }

    /// <summary>
    /// GameOver marks the end of the game, and Status holds one PlayerStatus for each player it
    /// reports.
    /// </summary>
    [Serializable] public class GameStatus { public int LobbyId { get; set; } public bool GameOver { get; set; } public List<PlayerStatus> Status { get; set; } }

    [Serializable]
    public class PieceMoveRequest
    {
        /// <summary>
        /// A request names only the piece and its target square. The PieceMoved reply adds
        /// MoveStartingTime and MoveDuration.
        /// </summary>
        public int LobbyId { get; set; }
        public int PieceId { get; set; }
        public int TargetX { get; set; }
        public int TargetY { get; set; }
    }

    [Serializable]
    public class PlaceRequest
    {
        public int LobbyId { get; set; }
        public PieceType Type { get; set; }
        public int TargetX { get; set; }
        public int TargetY { get; set; }
    }

    [Serializable]
    public class PieceMoved
    {
        public int LobbyId { get; set; }
        public int PieceId { get; set; }
        public int TargetX { get; set; }
        public int TargetY { get; set; }
        /// <summary>
        /// MoveStartingTime and MoveDuration are longs, as are the other times in these messages.
        /// No unit is set here.
        /// </summary>
        public long MoveStartingTime { get; set; }
        public long MoveDuration { get; set; }
    }

    [Serializable]
    public class PieceInDanger
    {
        /// <summary>
        /// Carries the same PieceId and AttackerPieceId pair as PieceCaptured, plus a CaptureTime.
        /// </summary>
        public int LobbyId { get; set; }
        public int PieceId { get; set; }
        public int AttackerPieceId { get; set; }
        public long CaptureTime { get; set; }
    }

    [Serializable]
    public class PieceCaptured
    {
        public int LobbyId { get; set; }
        public int PieceId { get; set; }
        public int AttackerPieceId { get; set; }
    }

    [Serializable]
    public class PiecePlaced
    {
        public int LobbyId { get; set; }
        public int PieceId { get; set; }
        public int Player { get; set; }
        public PieceType Type { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>
        /// Besides a place time, PiecePlaced carries the new PieceId, owner, type and square that
        /// PlaceRequest does not carry.
        /// </summary>
        public long PlaceTime { get; set; }
    }

    [Serializable]
    public class PieceInHand
    {
        public int LobbyId { get; set; }
        public int Player { get; set; }
        public PieceType Type { get; set; }
        public int Count { get; set; }
    }

    // A piece as it stands, for a client that joins a game under way.
    [Serializable]
    public class PieceStatus
    {
        /// <summary>
        /// Brings together what PiecePlaced, PieceMoved and PieceInDanger send separately, and adds
        /// the IsAlive and IsMoving flags. With these, one message can describe a piece in any
        /// state.
        /// </summary>
        public int LobbyId { get; set; }
        public int PieceId { get; set; }
        public int Player { get; set; }
        public PieceType Type { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int TargetX { get; set; }
        public int TargetY { get; set; }
        public bool IsAlive { get; set; }
        public bool IsMoving { get; set; }
        public long MoveStartingTime { get; set; }
        public long MoveDelayStart { get; set; }
        public long MoveDelayDuration { get; set; }
        public long CaptureTime { get; set; }
        public int AttackerPieceId { get; set; }
    }
}
