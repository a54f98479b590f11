/*
 * Extends the standard board with two docks of per-player piece-stack buttons, pawn through queen,
 * which count captured pieces and serve as a source for placing them. Board events drive the
 * counts: a predicted capture adds to the attacker's stack, a revoked one removes it, received
 * placeable pieces add, and placed pieces remove. ArrangeUI puts the perspective player's buttons
 * in the bottom dock, then sizes and positions both docks in one of two layouts chosen by
 * Settings.UseAlternateZH, the same flag CalculateBoardLayout reads to reserve room. Buttons that
 * request painting are queued, drawn and cleared on the next OnPaint, before the board itself
 * paints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tempest.Client.Interface;
using Tempest.Messages;

namespace Tempest.Client
{
    class CrazyhouseBoardControl : StandardBoardControl
    {
        /// <summary>
        /// Holds the perspective player's buttons, and it is the only dock GetPiece takes pieces
        /// from.
        /// </summary>
        private Dock bottomDock;
        /// <summary>
        /// Holds the other side's buttons; GetPiece does not search it.
        /// </summary>
        private Dock topDock;

        /// <summary>
        /// Slots 0 to 4 hold pawn, knight, bishop, rook and queen, in the order GetButton indexes.
        /// There is no king slot, so kings never get a stack.
        /// </summary>
        private PieceStackButton[] whiteButtons = new PieceStackButton[5];
        private PieceStackButton[] blackButtons = new PieceStackButton[5];

        /// <summary>
        /// Buttons that raised PaintRequested since the last OnPaint. It is a plain list, so a
        /// button that requests painting twice is listed and drawn twice.
        /// </summary>
        private List<PieceStackButton> buttonPaintQueue = new List<PieceStackButton>();

        public CrazyhouseBoardControl(Board board, Player me) : base(board, me)
        {
            this.bottomDock = new Dock(this);
            this.topDock = new Dock(this);

            // This is only the initial layout; ArrangeUI resets both docks' layouts every time it
            // runs.
            this.topDock.Layout = DockLayout.RightToLeft;

            board.Initialized += this.board_Initialized;
            board.CapturePredicted += this.board_CapturePredicted;
            board.CaptureRevoked += this.board_CaptureRevoked;
            board.CaptureConfirmed += this.board_CaptureConfirmed;
            board.PiecePlaced += this.board_PiecePlaced;
            board.PlaceablePieceReceived += this.board_PlaceablePieceReceived;

            // Builds the buttons now; board_Initialized builds a new set of button objects again
            // later.
            this.CreateButtons();
        }

        /// <summary>
        /// A board piece defers to the base. For a piece dragged out of a stack (IsAlive false),
        /// the drag counts as moved only once the pointer leaves that piece's button rectangle;
        /// with no matching button it counts as moved at once.
        /// </summary>
        protected override bool DraggingPieceMoved(int x, int y)
        {
            if (this.draggingPiece.IsAlive)
            {
                return base.DraggingPieceMoved(x, y);
            }
            else
            {
                var b = this.GetButton(this.draggingPiece.Type, this.draggingPiece.Player);
                if (b != null)
                {
                    return !new Rectangle(b.X, b.Y, b.Width, b.Height).Contains(x, y);
                }
                return true;
            }
        }

        private void board_Initialized(Board board)
        {
            this.CreateButtons();
        }

        /// <summary>
        /// A type with no button, such as King, is ignored.
        /// </summary>
        private void board_PlaceablePieceReceived(int player, PieceType type, int count)
        {
            var b = this.GetButton(type, player);
            if (b != null)
            {
                // The loop tests the count and then decrements it: a count of 3 tests 3, 2 and 1,
                // so Add is called three times and the loop stops at 0.
                while (count-- != 0)
                {
                    b.Add();
                }
            }
        }

        private void board_PiecePlaced(Piece piece)
        {
            // Looks up by OriginalType, the same key the capture handlers use when they add to a
            // stack.
            var b = this.GetButton(piece.OriginalType, piece.Player);
            if (b != null)
            {
                b.Remove();
            }
        }

        /// <summary>
        /// Saves the current owner and type into PreviousPlayer and PromotedType;
        /// board_CaptureRevoked restores Player and Type from these two fields.
        /// </summary>
        private void board_CaptureConfirmed(Piece piece)
        {
            piece.PreviousPlayer = piece.Player;
            piece.PromotedType = piece.Type;
        }

        private void board_CapturePredicted(Piece piece)
        {
            // Kings never enter a stack. A capture with AttackerId -1 has no known attacker and
            // leaves the piece untouched.
            if (piece.Type != PieceType.King)
            {
                if (piece.AttackerId == -1)
                {
                    return;
                }

                var attacker = this.board.GetPiece(piece.AttackerId);
                // If the attacker id no longer resolves to a piece, nothing changes.
                if (attacker != null)
                {
                    // Hands ownership to the attacker and reverts any promotion. For example, a
                    // pawn promoted to a queen has Type reset to Pawn and adds one piece to the
                    // attacker's pawn button.
                    piece.Player = attacker.Player;
                    piece.Type = piece.OriginalType;

                    var b = this.GetButton(piece.OriginalType, attacker.Player);
                    if (b != null)
                    {
                        b.Add();
                    }
                }
            }
        }

        /// <summary>
        /// Undoes a predicted capture by restoring owner and type from the values saved when it was
        /// predicted and taking the piece back out of the stack.
        /// </summary>
        private void board_CaptureRevoked(Piece piece)
        {
            if (piece.Type != PieceType.King)
            {
                if (piece.AttackerId == -1)
                {
                    return;
                }

                var attacker = this.board.GetPiece(piece.AttackerId);

                // Unlike the predicted path, owner and type are restored even when the attacker is
                // no longer found.
                piece.Player = piece.PreviousPlayer;
                piece.Type = piece.PromotedType;

                // Removes from the attacker's stack, which mirrors the Add made in
                // board_CapturePredicted; an attacker no longer on the board leaves it alone.
                var b = attacker == null ? null : this.GetButton(piece.OriginalType, attacker.Player);
                if (b != null)
                {
                    b.Remove();
                }
            }
        }

        /// <summary>
        /// Creates five buttons per side from the piece graphics for players 0 and 1, and each
        /// button queues itself for the next paint when it requests painting. Each call replaces
        /// every button object in both arrays.
        /// </summary>
        private void CreateButtons()
        {
            this.whiteButtons[0] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Pawn, 0)), PieceType.Pawn);
            this.whiteButtons[1] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Knight, 0)), PieceType.Knight);
            this.whiteButtons[2] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Bishop, 0)), PieceType.Bishop);
            this.whiteButtons[3] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Rook, 0)), PieceType.Rook);
            this.whiteButtons[4] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Queen, 0)), PieceType.Queen);

            this.blackButtons[0] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Pawn, 1)), PieceType.Pawn);
            this.blackButtons[1] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Knight, 1)), PieceType.Knight);
            this.blackButtons[2] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Bishop, 1)), PieceType.Bishop);
            this.blackButtons[3] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Rook, 1)), PieceType.Rook);
            this.blackButtons[4] = new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Queen, 1)), PieceType.Queen);

            foreach (var whiteButton in this.whiteButtons)
            {
                whiteButton.BackColor = Color.Wheat;
                whiteButton.PaintRequested += b =>
                {
                    this.buttonPaintQueue.Add(b);
                };
            }

            foreach (var blackButton in this.blackButtons)
            {
                blackButton.BackColor = Color.Wheat;
                blackButton.PaintRequested += b =>
                {
                    this.buttonPaintQueue.Add(b);
                };
            }
        }

        private void FillDock(Dock dock, PieceStackButton[] buttons)
        {
            foreach (var button in buttons)
            {
                dock.Add(button);
            }
        }

        private void SetButtonSizes()
        {
            // Buttons are square: a full square under UseAlternateZH, otherwise 80 percent of one.
            // With a squareSize of 50, that is 50 or 40 pixels.
            int s = Settings.UseAlternateZH ? this.squareSize : (int)(0.8 * this.squareSize);
            foreach (var whiteButton in this.whiteButtons)
            {
                whiteButton.Width = whiteButton.Height = s;
            }

            foreach (var blackButton in this.blackButtons)
            {
                blackButton.Width = blackButton.Height = s;
            }
        }

        /// <summary>
        /// Maps a type and player to a stack button. Any player other than Player.Position0 gets
        /// the black buttons. Types with no stack, such as King, give null, which every caller here
        /// checks for.
        /// </summary>
        private PieceStackButton GetButton(PieceType type, int player)
        {
            switch (type)
            {
                case PieceType.Pawn:
                    return player == Player.Position0 ? this.whiteButtons[0] : this.blackButtons[0];
                case PieceType.Knight:
                    return player == Player.Position0 ? this.whiteButtons[1] : this.blackButtons[1];
                case PieceType.Bishop:
                    return player == Player.Position0 ? this.whiteButtons[2] : this.blackButtons[2];
                case PieceType.Rook:
                    return player == Player.Position0 ? this.whiteButtons[3] : this.blackButtons[3];
                case PieceType.Queen:
                    return player == Player.Position0 ? this.whiteButtons[4] : this.blackButtons[4];
            }
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Docks paint first. Queued buttons then draw their bitmaps inside one GdiContext, and
            // their text through the plain Graphics only after that context is disposed.
            this.topDock.Paint(e.Graphics);
            this.bottomDock.Paint(e.Graphics);

            using (var gdi = new GdiContext(e.Graphics))
            {
                foreach (var b in this.buttonPaintQueue)
                {
                    b.PaintBitmap(gdi);
                }
            }

            foreach (var b in this.buttonPaintQueue)
            {
                b.PaintText(e.Graphics);
            }
            // Once the queue is cleared, a button is drawn again only after it raises
            // PaintRequested anew.
            this.buttonPaintQueue.Clear();

            base.OnPaint(e);
        }

        /// <summary>
        /// For a piece dragged from a stack, outlines its button with a 3-pixel aqua rectangle
        /// instead of a board square.
        /// </summary>
        protected override void PaintOriginSquare(PaintEventArgs e)
        {
            if (this.draggingPiece != null)
            {
                if (this.draggingPiece.IsAlive)
                {
                    base.PaintOriginSquare(e);
                }
                else
                {
                    var b = this.GetButton(this.draggingPiece.Type, this.draggingPiece.Player);
                    if (b != null)
                    {
                        using (var pen = new Pen(Color.Aqua, 3f))
                            e.Graphics.DrawRectangle(pen, b.X, b.Y, b.Width, b.Height);
                    }
                }
            }
        }

        /// <summary>
        /// Reserves room for the docks before the base computes square size and offsets. The
        /// default layout adds one square plus 12 pixels on the left; UseAlternateZH adds one
        /// square plus 24 pixels above and below.
        /// </summary>
        protected override void CalculateBoardLayout(System.Windows.Forms.Control control, out int squareSize, out int xOffset, out int yOffset)
        {
            if (!Settings.UseAlternateZH)
            {
                this.extraTopSquares = 0;
                this.extraBottomSquares = 0;

                this.topPadding = 0;
                this.bottomPadding = 0;

                this.extraLeftSquares = 1;
                this.leftPadding = 12;
            }
            else
            {
                this.extraTopSquares = 1;
                this.extraBottomSquares = 1;

                this.topPadding = 24;
                this.bottomPadding = 24;

                this.extraLeftSquares = 0;
                this.leftPadding = 0;
            }

            base.CalculateBoardLayout(control, out squareSize, out xOffset, out yOffset);
        }

        protected override void ArrangeUI()
        {
            base.ArrangeUI();
            // The docks are assigned in this class's constructor body, after the base constructor
            // has run, so they can still be null here.
            if (this.bottomDock != null && this.topDock != null)
            {
                this.bottomDock.Clear();
                this.topDock.Clear();

                // A perspective of Position0 puts the white stacks at the bottom; any other
                // perspective puts the black stacks there.
                if (this.perspective == Player.Position0)
                {
                    this.FillDock(this.bottomDock, this.whiteButtons);
                    this.FillDock(this.topDock, this.blackButtons);
                }
                else
                {
                    this.FillDock(this.bottomDock, this.blackButtons);
                    this.FillDock(this.topDock, this.whiteButtons);
                }

                this.SetButtonSizes();

                // In the default layout, the docks sit 12 pixels left of the board, 80 percent of
                // a square wide and half the board's rows tall (integer division). With 8 rows of
                // 50 pixels, each dock is 40 by 200 pixels at x = boardXOffset - 52, the top one
                // aligned with the board's top edge and the bottom one with its bottom edge.
                if (!Settings.UseAlternateZH)
                {
                    this.topDock.BackColor = Color.Wheat;
                    this.bottomDock.BackColor = Color.Wheat;

                    this.topDock.Layout = DockLayout.TopToBottom;
                    this.bottomDock.Layout = DockLayout.BottomToTop;

                    this.topDock.Width = (int)(0.8 * this.squareSize);
                    this.bottomDock.Width = (int)(0.8 * this.squareSize);
                    this.topDock.Height = this.board.Height / 2 * this.squareSize;
                    this.bottomDock.Height = this.board.Height / 2 * this.squareSize;

                    this.topDock.X = this.boardXOffset - this.topDock.Width - 12;
                    this.bottomDock.X = this.boardXOffset - this.bottomDock.Width - 12;
                    this.topDock.Y = this.boardYOffset;
                    this.bottomDock.Y = this.boardYOffset + this.board.Height * this.squareSize - this.bottomDock.Height;

                    this.topDock.PerformLayout();
                    this.bottomDock.PerformLayout();
                }
                else
                {
                    // In the alternate layout, each dock is one square tall and as wide as the
                    // board, 12 pixels above or below it.
                    this.topDock.BackColor = Color.Black;
                    this.bottomDock.BackColor = Color.Black;

                    this.topDock.Layout = DockLayout.RightToLeft;
                    this.bottomDock.Layout = DockLayout.LeftToRight;

                    this.bottomDock.X = this.boardXOffset;
                    this.topDock.X = this.boardXOffset;
                    this.bottomDock.Width = this.squareSize * this.board.Width;
                    this.topDock.Width = this.squareSize * this.board.Width;
                    this.bottomDock.Height = this.squareSize;
                    this.topDock.Height = this.squareSize;
                    this.bottomDock.Y = this.boardYOffset + this.squareSize * this.board.Height + 12;
                    this.topDock.Y = this.boardYOffset - this.topDock.Height - 12;

                    this.topDock.PerformLayout();
                    this.bottomDock.PerformLayout();
                }
            }
        }

        /// <summary>
        /// When no board piece is under the point, a non-empty bottom-dock button yields a new
        /// piece of that button's type, owned by the perspective player, with id -1 and IsAlive
        /// false. DraggingPieceMoved and PaintOriginSquare test IsAlive to treat it as a stack
        /// drag.
        /// </summary>
        protected override Piece GetPiece(int x, int y)
        {
            var piece = base.GetPiece(x, y);
            if (piece == null)
            {
                var b = this.bottomDock.Get(x, y) as PieceStackButton;
                if (b != null && b.StackCount > 0)
                {
                    piece = new Piece(b.Type, this.board, this.perspective, -1);
                    piece.IsAlive = false;
                }
            }
            return piece;
        }
    }
}
