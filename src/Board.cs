/*
 * Keeps a client-side copy of a game board, driven by server messages and a local clock. Each
 * UpdatePiece overload applies one message type to the pieces held by id, to the grid of resting
 * pieces and to the list of moving ones. Update is polled to finish moves and predict captures
 * from per-piece server times. Initialize must run before InitializePieces or any grid access, and
 * Start sets the clock that GetServerTime and the stored time offsets depend on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Tempest.Messages;

namespace Tempest.Client
{
    public class Board
    {

        protected Lobby lobby;

        public Lobby Lobby
        {
            get { return lobby; }
        }

        public int LobbyId
        {
            get { return lobby.LobbyId; }
        }

        /// <summary>
        /// Server time passed to Start; the stopwatch measures local elapsed time from that moment.
        /// </summary>
        protected long serverTimeOffset;

        protected Stopwatch stopwatch = new Stopwatch();

        public bool IsActive
        {
            get { return stopwatch.IsRunning; }
        }

        /// <summary>
        /// Indexed [x, y] as [column, row]; allocated only by Initialize. Holds pieces at rest,
        /// while moving pieces are kept off it until they arrive.
        /// </summary>
        protected Piece[,] pieceGrid;
        protected int width, height;
        protected int numPlayers;
        protected int deadPlayers;
        /// <summary>
        /// Pieces whose move is in progress; Update removes them on arrival, and a piece is added
        /// only if not already present.
        /// </summary>
        protected List<Piece> movingPieces = new List<Piece>();
        protected Dictionary<int, Piece> piecesById = new Dictionary<int, Piece>();

        public int Width
        {
            get { return width; }
        }
        public int Height
        {
            get { return height; }
        }
        public IEnumerable<Piece> Pieces
        {
            get { return piecesById.Values; }
        }
        public IEnumerable<Piece> MovingPieces
        {
            get { return movingPieces; }
        }

        #region Events
        public event PieceEventDelegate CapturePredicted;
        public event PieceEventDelegate CaptureConfirmed;
        public event PieceEventDelegate CaptureRevoked;
        public event PieceEventDelegate PiecePlaced;
        public event PieceEventDelegate MoveFinished;
        public event PlaceablePieceReceivedDelegate PlaceablePieceReceived;
        public event BoardPlayerEventDelegate PlayerKilled;
        public event BoardEventDelegate Initialized;
        #endregion

        public Board(Lobby lobby, int width, int height, int numPlayers)
        {
            this.lobby = lobby;
            this.width = width;
            this.height = height;
            this.numPlayers = numPlayers;
        }

        /// <summary>
        /// Meant to be polled. It works in two passes, and each pass first collects pieces and only
        /// afterwards acts on them, so no collection is changed while being enumerated.
        /// </summary>
        public void Update()
        {
            List<Piece> capturedPieces = new List<Piece>();

            // Check for predicted captures
            foreach (Piece piece in piecesById.Values)
            {
                long now = GetServerTime(piece);
                // A CaptureTime of 0 means no pending capture. The prediction resets it to 0, so a
                // piece is predicted at most once until a new time arrives.
                if (piece.CaptureTime > 0 && piece.CaptureTime <= now)
                {
                    capturedPieces.Add(piece);
                }
            }

            foreach (Piece piece in capturedPieces)
            {
                OnPieceCapturePrediction(piece);
            }

            capturedPieces.Clear();

            #region Moving pieces
            // Check if some moving pieces has reached their destination
            foreach (Piece piece in movingPieces)
            {
                long now = GetServerTime(piece);
                // A piece with a predicted capture is not alive, so it stays in movingPieces and
                // does not arrive until a later message revokes the capture.
                if (piece.IsMoving && now >= piece.MoveStartingTime + piece.MoveDuration && piece.IsAlive)
                {
                    piece.IsMoving = false;
                    // MoveDuration is different from MoveDelayDuration. MoveDelayDuration represents the
                    // time a piece has to wait before starting to move, so at the location of the new square.
                    // This is to make sure the pieces are processed correctly on the server and
                    // make sure that if both pieces were moving at the same time, at least one of them
                    // should get captured

                    // Set location to target.
                    piece.X = piece.TargetX;
                    piece.Y = piece.TargetY;
                    pieceGrid[piece.X, piece.Y] = piece;

                    // The list is reused here to hold the arrivals, because removing them from
                    // movingPieces inside the loop above would break its enumeration.
                    capturedPieces.Add(piece);
                }
            }

            foreach (Piece piece in capturedPieces)
            {
                movingPieces.Remove(piece);
                if (MoveFinished != null)
                { MoveFinished(piece); }
            }
            #endregion
        }

        /// <summary>
        /// Replaces the grid and forgets every piece, so pieces made after this start from nothing.
        /// </summary>
        public virtual void Initialize()
        {
            piecesById.Clear();
            movingPieces.Clear();

            this.pieceGrid = new Piece[width, height];
            deadPlayers = 0;

            if (Initialized != null)
            { Initialized(this); }
        }

        /// <summary>
        /// Uses the grid made by Initialize. Pieces already known by id are kept and only moved to
        /// their starting squares; the others are created.
        /// </summary>
        public void InitializePieces()
        {
            List<BoardSetup.Piece> pieces = BoardSetup.GetSetup(this.Lobby.GameType);

            foreach (BoardSetup.Piece setup in pieces)
            {
                Piece piece;
                if (!piecesById.TryGetValue(setup.PieceId, out piece))
                {
                    piece = new Piece(setup.PieceType, this, setup.Player, setup.PieceId);
                    piecesById.Add(piece.PieceId, piece);
                }

                piece.X = setup.X;
                piece.Y = setup.Y;
                pieceGrid[piece.X, piece.Y] = piece;
            }
        }

        /// <summary>
        /// Full state sync for one piece. A dead status removes it; otherwise the piece is created
        /// if unknown, a predicted capture is revoked, and position, timing and grid placement are
        /// overwritten.
        /// </summary>
        public void UpdatePiece(PieceStatus status)
        {
            Piece piece;
            bool isNew = false;

            // A dead status for an unknown piece creates nothing, so piece stays null on the
            // removal path below, where only null-tolerant checks use it.
            if (!piecesById.TryGetValue(status.PieceId, out piece) && status.IsAlive)
            {
                piece = new Piece(status.Type, this, status.Player, status.PieceId);
                piecesById.Add(piece.PieceId, piece);
                isNew = true;
            }

            if (!status.IsAlive)
            {
                piecesById.Remove(status.PieceId);
                movingPieces.Remove(piece);

                // Only clears the square if this piece is the one there, so a different piece that
                // took the square is left in place.
                if (pieceGrid[status.X, status.Y] == piece)
                {
                    pieceGrid[status.X, status.Y] = null;
                }

                return;
            }

            if (!piece.IsAlive)
            {
                OnPieceCaptureRevoked(piece);
            }

            // Only for pieces that just started moving
            if (!piece.IsMoving && status.IsMoving && !isNew && piece.X == status.X && piece.Y == status.Y)
            {
                pieceGrid[piece.X, piece.Y] = null;
            }

            piece.TargetX = status.TargetX;
            piece.TargetY = status.TargetY;
            piece.X = status.X;
            piece.Y = status.Y;

            // Just in case the server doesn't know the time. This works okay
            // for computing piece.GetServerTime()
            if (!piece.IsMoving && status.IsMoving)
            {
                // A start time earlier than the board's start gives the piece no offset, so it
                // shares the board clock.
                if (status.MoveStartingTime < serverTimeOffset)
                {
                    piece.ServerTimeOffset = 0;
                }
                else
                {
                    // Worked example: Start(10000), 500 ms elapsed, move starting at 10800 gives
                    // 10800 - 500 - 10000 = 300, so GetServerTime for this piece reads 10800 at
                    // this moment.
                    piece.ServerTimeOffset = status.MoveStartingTime - stopwatch.ElapsedMilliseconds - serverTimeOffset;
                }
            }

            piece.IsMoving = status.IsMoving;
            piece.MoveStartingTime = status.MoveStartingTime;
            piece.MoveDelayStart = status.MoveDelayStart;
            // MoveDuration is derived here as the gap between the delay start and the move start,
            // e.g. 12000 - 11400 = 600.
            piece.MoveDuration = piece.MoveDelayStart - piece.MoveStartingTime;
            piece.MoveDelayDuration = status.MoveDelayDuration;
            piece.CaptureTime = status.CaptureTime;

            if (piece.IsMoving)
            {
                if (!movingPieces.Contains(piece))
                {
                    movingPieces.Add(piece);
                }
            }
            else
            {
                pieceGrid[piece.X, piece.Y] = piece;
            }

            piece.AttackerId = status.AttackerPieceId;
        }

        /// <summary>
        /// Places a piece as resting and alive at once, putting it on the grid and resetting its
        /// timing to the place time.
        /// </summary>
        public void UpdatePiece(PiecePlaced status)
        {
            Piece piece;
            if (!piecesById.TryGetValue(status.PieceId, out piece))
            {
                piece = new Piece(status.Type, this, status.Player, status.PieceId);
                piecesById.Add(piece.PieceId, piece);
            }

            piece.Player = status.Player;
            piece.PreviousPlayer = status.Player;
            piece.IsMoving = false;
            piece.IsAlive = true;
            piece.Type = status.Type;
            piece.X = status.X;
            piece.Y = status.Y;
            piece.MoveStartingTime = status.PlaceTime;
            piece.MoveDuration = 0;
            piece.MoveDelayStart = status.PlaceTime;
            // Half again the lobby wait, with integer division: 1000 gives 1500, 1001 gives 1501.
            piece.MoveDelayDuration = lobby.MillisecondsForWait + lobby.MillisecondsForWait / 2;
            // Same offset formula as for moves, but without the fallback to 0 for times before the
            // board started.
            piece.ServerTimeOffset = status.PlaceTime - stopwatch.ElapsedMilliseconds - serverTimeOffset;
            pieceGrid[piece.X, piece.Y] = piece;

            if (PiecePlaced != null)
            { PiecePlaced(piece); }
        }

        /// <summary>
        /// Unknown ids are ignored. A move to the piece's own square only records the target and
        /// changes nothing else.
        /// </summary>
        public void UpdatePiece(PieceMoved status)
        {
            Piece piece;
            if (piecesById.TryGetValue(status.PieceId, out piece))
            {
                piece.TargetX = status.TargetX;
                piece.TargetY = status.TargetY;

                if (piece.X == piece.TargetX && piece.Y == piece.TargetY)
                    return;

                if (!movingPieces.Contains(piece))
                {
                    movingPieces.Add(piece);
                }

                if (status.MoveStartingTime < serverTimeOffset)
                {
                    piece.ServerTimeOffset = 0;
                }
                else
                {
                    piece.ServerTimeOffset = status.MoveStartingTime - stopwatch.ElapsedMilliseconds - serverTimeOffset;
                }

                if (!piece.IsAlive)
                {
                    OnPieceCaptureRevoked(piece);
                }

                piece.IsAlive = true;
                piece.IsMoving = true;
                piece.MoveStartingTime = status.MoveStartingTime;
                piece.MoveDuration = status.MoveDuration;
                piece.MoveDelayStart = piece.MoveStartingTime + piece.MoveDuration;
                piece.MoveDelayDuration = lobby.MillisecondsForWait;
                // Starting a move drops any pending capture prediction.
                piece.CaptureTime = 0;

                // The old square is cleared only if it still holds this piece, since the piece now
                // lives only in movingPieces until Update lands it.
                if (piece == GetPiece(piece.X, piece.Y))
                {
                    pieceGrid[piece.X, piece.Y] = null;
                }
            }
        }

        /// <summary>
        /// Records a capture time that Update later compares with the piece's server time to
        /// predict the capture.
        /// </summary>
        public void UpdatePiece(PieceInDanger status)
        {
            Piece piece;
            if (piecesById.TryGetValue(status.PieceId, out piece))
            {
                if (!piece.IsAlive)
                {
                    OnPieceCaptureRevoked(piece);
                }

                piece.IsAlive = true;
                piece.CaptureTime = status.CaptureTime;
                piece.AttackerId = status.AttackerPieceId;
            }
        }

        public void UpdatePiece(PieceCaptured status)
        {
            Piece piece;
            if (piecesById.TryGetValue(status.PieceId, out piece))
            {
                piece.AttackerId = status.AttackerPieceId;
                // A player piece is not marked dead here; its loss goes through OnPlayerKilled,
                // which may remove all of that player's pieces.
                if (piece.Type == PieceType.Player)
                {
                    OnPlayerKilled(piece.Player);
                }
                else
                {
                    piece.IsAlive = false;
                }

                // Raised for both piece kinds, after OnPlayerKilled for a player piece.
                if (CaptureConfirmed != null)
                { CaptureConfirmed(piece); }
            }
        }

        public void UpdatePiece(PieceInHand status)
        {
            if (PlaceablePieceReceived != null)
            { PlaceablePieceReceived(status.Player, status.Type, status.Count); }
        }

        /// <summary>
        /// Must be called before times are meaningful: IsActive is true only while the stopwatch
        /// runs, and Reset makes elapsed time count from this call.
        /// </summary>
        public void Start(long startTime)
        {
            serverTimeOffset = startTime;
            stopwatch.Reset();
            stopwatch.Start();
        }
        public void Stop()
        {
            stopwatch.Stop();
        }

        /// <summary>
        /// Board time plus the piece's own offset, so pieces whose move times came from the server
        /// can run ahead of or behind the board clock.
        /// </summary>
        public long GetServerTime(Piece piece)
        {
            return stopwatch.ElapsedMilliseconds + serverTimeOffset + piece.ServerTimeOffset;
        }

        /// <summary>
        /// Out-of-range squares give null instead of an exception.
        /// </summary>
        public Piece GetPiece(int column, int row)
        {
            if (column < 0 || column >= width || row < 0 || row >= height)
                return null;

            return pieceGrid[column, row];
        }
        public Piece GetPiece(int pieceId)
        {
            Piece result;
            piecesById.TryGetValue(pieceId, out result);
            return result;
        }

        /// <summary>
        /// Marks the piece dead but leaves it in piecesById, so it is still listed by Pieces and
        /// found by GetPiece(int).
        /// </summary>
        protected void RemovePiece(Piece piece)
        {
            piece.IsAlive = false;

            movingPieces.Remove(piece);
            // A moving piece was already taken off the grid when its move began, and the square
            // check avoids clearing another piece.
            if (!piece.IsMoving && pieceGrid[piece.X, piece.Y] == piece)
            {
                pieceGrid[piece.X, piece.Y] = null;
            }
        }

        protected void OnPieceCapturePrediction(Piece piece)
        {
            piece.IsAlive = false;
            piece.CaptureTime = 0;
            // Owner and type are saved before the handlers change them, for a revoke to restore.
            piece.PreviousPlayer = piece.Player;
            piece.PromotedType = piece.Type;

            if (CapturePredicted != null)
            { CapturePredicted(piece); }
        }
        protected void OnPieceCaptureRevoked(Piece piece)
        {
            piece.IsAlive = true;
            // Revoking a capture restores the type the piece had, a promotion included.
            piece.Type = piece.PromotedType;

            if (CaptureRevoked != null)
            { CaptureRevoked(piece); }
        }

        /// <summary>
        /// Worked example with four players: the first and second kills give 1 and 2, below 3, so
        /// their pieces are removed; the third gives 3, so the last loser's pieces stay on the
        /// board.
        /// </summary>
        protected void OnPlayerKilled(int player)
        {
            deadPlayers++;

            // Immediately remove all of his pieces
            if (deadPlayers < numPlayers - 1)
            {
                RemovePlayer(player);
            }

            if (PlayerKilled != null)
            { PlayerKilled(player); }
        }

        /// <summary>
        /// Collects the pieces first and then marks each one dead, because the grid and moving list
        /// change during removal.
        /// </summary>
        public void RemovePlayer(int player)
        {
            List<Piece> playerPieces = new List<Piece>();

            foreach (Piece piece in piecesById.Values)
            {
                if (piece.Player == player)
                {
                    playerPieces.Add(piece);
                }
            }

            foreach (Piece piece in playerPieces)
            {
                RemovePiece(piece);
            }
        }
    }
}
