/*
 * A mutable client-side model of one piece, holding its position, movement timing, owner and type.
 * The constructor sets Type, OriginalType and PromotedType to the same value and PreviousPlayer to
 * the owner. Capture handlers can then overwrite Type and Player and later restore them from these
 * saved copies.
 */
namespace Tempest.Client
{
    using System;
    using Tempest.Messages;

    public class Piece
    {
        private readonly Board board;
        private readonly int id;

        public Piece(PieceType type, Board board, int player, int id)
        {
            this.Type = type;
            this.OriginalType = type;
            this.PromotedType = type;
            this.board = board;
            this.Player = player;
            this.id = id;
            this.IsMoving = false;
            // Starts at minus one million rather than zero, far below any non-negative time value.
            this.MoveDelayStart = -1000000L;
            this.CaptureTime = 0L;
            this.IsAlive = true;
            this.PreviousPlayer = player;
            // -1 marks a piece with no attacker; the crazyhouse capture handlers return early on
            // it for any piece that is not a king.
            this.AttackerId = -1;
        }

        public Board Board
        {
            get { return this.board; }
        }

        public long CaptureTime { get; set; }

        public int Player { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int TargetX { get; set; }

        public int TargetY { get; set; }

        public long MoveStartingTime { get; set; }

        public long MoveDuration { get; set; }

        public bool IsMoving { get; set; }

        public long MoveDelayStart { get; set; }

        public long MoveDelayDuration { get; set; }

        public long ServerTimeOffset { get; set; }

        public bool IsAlive { get; set; }

        public int AttackerId { get; set; }

        public int PreviousPlayer { get; set; }

        public int PieceId
        {
            get { return this.id; }
        }

        public PieceType Type { get; set; }

        public PieceType OriginalType { get; set; }

        /// <summary>
        /// Type saved when a capture is predicted or confirmed, and restored on revoke.
        /// </summary>
        public PieceType PromotedType { get; set; }
    }
}
