/*
 * Draws a four-player crazyhouse board with, around the board, four docks of captured-piece
 * stacks: one dock per player, five piece kinds each. Board events keep the stack counts current.
 * A predicted capture gives the piece to the attacker and adds it to the attacker's stack. A
 * revoked capture restores the saved owner and type and takes the piece back out of the stack. A
 * placed piece leaves its stack. When a button is asked to paint, it adds itself to a queue, which
 * OnPaint drains. ArrangeUI decides from the viewer's seat which player's stacks fill which dock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tempest.Messages;
using Tempest.Client.Interface;
namespace Tempest.Client
{	
	public class FourWayCrazyhouseBoardControl : FourWayBoardControl
	{
		/// <summary>
		/// One dock per screen side; which player's stacks fill each one is decided in ArrangeUI
		/// from the perspective.
		/// </summary>
		private Dock bottomDock, topDock, leftDock, rightDock;
		/// <summary>
		/// Indexed as buttons[player][slot], with slots 0 to 4 holding pawn, knight, bishop, rook
		/// and queen, the same order GetButton maps piece types to.
		/// </summary>
		private PieceStackButton[][] buttons = new PieceStackButton[4][];
		/// <summary>
		/// Buttons add themselves here through PaintRequested while the docks paint, and OnPaint
		/// draws and then clears the list.
		/// </summary>
		private List<PieceStackButton> buttonPaintQueue = new List<PieceStackButton>();
		public FourWayCrazyhouseBoardControl (Board board, Player me)
			: base(board, me)
		{
			// Reserves an extra square row and 24 pixels above and below the board, where
			// ArrangeUI puts the top and bottom docks.
			extraTopSquares++;
			extraBottomSquares++;
			topPadding += 24; bottomPadding += 24;
			bottomDock = new Dock (this);
			topDock = new Dock (this);
			leftDock = new Dock (this);
			rightDock = new Dock (this);
			bottomDock.Layout = DockLayout.LeftToRight;
			topDock.Layout = DockLayout.RightToLeft;
			leftDock.Layout = DockLayout.TopToBottom;
			rightDock.Layout = DockLayout.BottomToTop;
			board.Initialized += board_Initialized;
			board.CapturePredicted += board_CapturePredicted;
			board.CaptureRevoked += board_CaptureRevoked;
			board.CaptureConfirmed += board_CaptureConfirmed;
			board.PiecePlaced +=  board_PiecePlaced;
			board.PlaceablePieceReceived += board_PlaceablePieceReceived;
			for(int i = 0; i < buttons.Length; i++)
			{
				buttons[i] = new PieceStackButton[5];
			}
			// Each constructed button starts with a count of zero; board_Initialized builds a
			// fresh set again.
			CreateButtons();
		}
		private void CreateButtons()
		{
			// One delegate is shared by every button, so all queued buttons land in the same list
			// whatever dock they sit in.
			PieceStackDelegate enqueue = (b) => buttonPaintQueue.Add(b);
			for(int j = 0; j < buttons.Length; j++){
				// The graphic is chosen by the player index j, so each player's stack shows that
				// player's piece colour.
				buttons[j][0] =  new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Pawn, j)), PieceType.Pawn);
				buttons[j][1] =  new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Knight, j)), PieceType.Knight);
				buttons[j][2] =  new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Bishop, j)), PieceType.Bishop);
				buttons[j][3] =  new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Rook, j)), PieceType.Rook);
				buttons[j][4] =  new PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(PieceType.Queen, j)), PieceType.Queen);
				foreach(PieceStackButton button in buttons[j])
				{
					button.BackColor = Color.Wheat;
					button.PaintRequested += enqueue;
				}
			}
		}
		/// <summary>
		/// The new buttons replace the old ones in the array only; the docks pick them up the next
		/// time ArrangeUI refills them.
		/// </summary>
		void board_Initialized (Board board)
		{
			CreateButtons();
		}
		/// <summary>
		/// Adds count pieces one at a time, so a count of 0 adds nothing; a player outside 0 to 3
		/// or a type without a stack, such as King, finds no button and is ignored.
		/// </summary>
		void board_PlaceablePieceReceived (int player, PieceType type, int count)
		{
			PieceStackButton button = GetButton(type, player);
			if(button != null)
			{
				while(count-- != 0)
				{
					button.Add();
				}
			}
		}
		/// <summary>
		/// Returns null for a player index outside the array or for any type other than the five
		/// stackable ones, so callers must check for null.
		/// </summary>
		PieceStackButton GetButton(PieceType type, int player)
		{
			if(player < 0 || player >= buttons.Length)
				return null;
			switch(type)
			{
				case PieceType.Pawn: return buttons[player][0];
				case PieceType.Knight: return buttons[player][1];
				case PieceType.Bishop: return buttons[player][2];
				case PieceType.Rook: return buttons[player][3];
				case PieceType.Queen: return buttons[player][4];
			}
			return null;
		}
		/// <summary>
		/// Uses OriginalType, so a promoted piece is taken from the stack of the type it started
		/// as, for example the pawn stack for a promoted pawn.
		/// </summary>
		void board_PiecePlaced (Piece piece)
		{
			PieceStackButton button = GetButton(piece.OriginalType, piece.Player);
			if(button != null)
			{
				button.Remove();
			}
		}

		/// <summary>
		/// Stores the piece's current owner and type as the values a later CaptureRevoked restores;
		/// kings are never recorded.
		/// </summary>
		void board_CaptureConfirmed (Piece piece)
		{
			if(piece.Type != PieceType.King)
			{
				piece.PreviousPlayer = piece.Player;
				piece.PromotedType = piece.Type;
			}
		}

		/// <summary>
		/// A predicted capture turns the piece over to the attacker in its original type and
		/// credits the attacker's stack. For example, a promoted queen that began as a pawn and is
		/// taken by player 2 becomes player 2's pawn, and player 2's pawn count goes up by one. An
		/// AttackerId of -1 means there is no attacker, and the capture is ignored.
		/// </summary>
		void board_CapturePredicted (Piece piece)
		{
			if(piece.Type != PieceType.King)
			{
				if(piece.AttackerId == -1) return;
				Piece attacker = board.GetPiece(piece.AttackerId);
				if(attacker != null)
				{
					piece.Player = attacker.Player;
					piece.Type = piece.OriginalType;
					PieceStackButton button = GetButton(piece.OriginalType, attacker.Player);
					if(button != null)
					{
						button.Add();
					}
				}
			}
		}

		void board_CaptureRevoked (Piece piece)
		{
			// Kings never enter a stack, so they are skipped here just as they are when the
			// capture is predicted.
			if(piece.Type != PieceType.King)
			{
				if(piece.AttackerId == -1) return;
				Piece attacker = board.GetPiece(piece.AttackerId);
				// Undoes the prediction from the values saved when it was made, then debits the
				// attacker's stack, unless the attacker is no longer on the board.
				piece.Player = piece.PreviousPlayer;
                piece.Type = piece.PromotedType;
				PieceStackButton button = attacker == null ? null : GetButton(piece.OriginalType, attacker.Player);
				if(button != null)
				{
					button.Remove();
				}
			}
		}


		/// <summary>
		/// The docks paint first so that the queue is filled. Bitmaps are then drawn through a
		/// single GdiContext, and the count text is drawn only after that context is disposed,
		/// because the Graphics cannot be drawn on while its HDC is held. The base board paints
		/// last.
		/// </summary>
		protected override void OnPaint (PaintEventArgs e)
		{
			topDock.Paint(e.Graphics);
			bottomDock.Paint(e.Graphics);
			leftDock.Paint(e.Graphics);
			rightDock.Paint(e.Graphics);
			using(GdiContext context = new GdiContext(e.Graphics))
			{
				foreach(PieceStackButton button in buttonPaintQueue)
				{
					button.PaintBitmap(context);
				}
			}
			foreach(PieceStackButton button in buttonPaintQueue)
			{
				button.PaintText(e.Graphics);
			}
			// Emptied so that the next paint draws only the buttons that ask again.
			buttonPaintQueue.Clear();
			base.OnPaint (e);
		}
		/// <summary>
		/// A dragged piece that is not alive came from a stack, so the source stack's button is
		/// outlined in aqua in place of an origin square.
		/// </summary>
		protected override void PaintOriginSquare (PaintEventArgs e)
		{
			if(draggingPiece != null)
			{
				if(draggingPiece.IsAlive)
				{
					base.PaintOriginSquare (e);
				}else
				{
					PieceStackButton button = GetButton(draggingPiece.Type, draggingPiece.Player);
					if(button != null)
					{
						using(System.Drawing.Pen p = new System.Drawing.Pen(System.Drawing.Color.Aqua, 3.0f))
							e.Graphics.DrawRectangle(p, button.X, button.Y, button.Width, button.Height);
					}
				}
			}
		}
		private void FillDock(Dock dock, PieceStackButton[] buttons)
		{
			foreach(PieceStackButton button in buttons)
			{
				dock.Add(button);
			}
		}
		/// <summary>
		/// Each stack button is a square one board square wide.
		/// </summary>
		private void SetButtonSizes()
		{
			for(int j = 0; j < buttons.Length; j++)
			{
				foreach(PieceStackButton button in buttons[j])
				{
					button.Width = button.Height = squareSize;
				}
			}
		}
		/// <summary>
		/// The dock null check skips dock layout if this runs before the constructor has created
		/// the docks.
		/// </summary>
		protected override void ArrangeUI ()
		{
			ArrangePlayerButtons();
			// Control buttons start 24 pixels beyond the right edge of the right dock: the board
			// ends at boardXOffset + squareSize*Width, then a 12-pixel gap, then one square of
			// dock. With offset 40, square 30 and width 14 that gives 24+40+420+12+30 = 526.
			ArrangeControlButtons(24+boardXOffset + squareSize * board.Width + 12 + squareSize);
			if(bottomDock != null && topDock != null)
			{
				bottomDock.Clear();
				topDock.Clear();
				leftDock.Clear();
				rightDock.Clear();
				// The viewer's own stacks always go in the bottom dock, and the other three
				// players are rotated to keep their places relative to the viewer.
				if(perspective == Player.Position0)
				{
					FillDock(bottomDock, buttons[0]);
					FillDock(topDock, buttons[1]);
					FillDock(leftDock, buttons[2]);
					FillDock(rightDock, buttons[3]);
				}else if(perspective == Player.Position1){
					FillDock(bottomDock, buttons[1]);
					FillDock(leftDock, buttons[3]);
					FillDock(topDock, buttons[0]);
					FillDock(rightDock, buttons[2]);
				}else if(perspective == Player.Position2){
					FillDock(bottomDock, buttons[2]);
					FillDock(leftDock, buttons[1]);
					FillDock(topDock, buttons[3]);
					FillDock(rightDock, buttons[0]);
				}else if(perspective == Player.Position3){
					FillDock(bottomDock, buttons[3]);
					FillDock(leftDock, buttons[0]);
					FillDock(topDock, buttons[2]);
					FillDock(rightDock, buttons[1]);
				}
				SetButtonSizes();
				// Each dock is one square thick, spans the board's full width or height, and sits
				// 12 pixels off its board edge.
				bottomDock.X = boardXOffset;
				bottomDock.Width = squareSize * board.Width;
				bottomDock.Height = squareSize;
				bottomDock.Y =  boardYOffset + squareSize * board.Height + 12;
				topDock.X = boardXOffset;
				topDock.Width = squareSize * board.Width;
				topDock.Height = squareSize;
				topDock.Y = boardYOffset - topDock.Height - 12;
				leftDock.Y = boardYOffset;
				leftDock.Height = squareSize * board.Height;
				leftDock.Width = squareSize;
				leftDock.X = boardXOffset - leftDock.Width - 12;
				rightDock.Y = boardYOffset;
				rightDock.Height = squareSize * board.Height;
				rightDock.Width = squareSize;
				rightDock.X = boardXOffset + squareSize * board.Width + 12;
				// Layout runs only after position and size are set, because the docks arrange
				// their buttons inside those bounds.
				bottomDock.PerformLayout();
				topDock.PerformLayout();
				leftDock.PerformLayout();
				rightDock.PerformLayout();
			}
		}

		/// <summary>
		/// When no board piece is at the point, a click on a non-empty stack in the bottom dock
		/// yields a piece that is not alive, has id -1 and belongs to the perspective player. Only
		/// the viewer's own stacks can start a drag.
		/// </summary>
		protected override Piece GetPiece (int x, int y)
		{
			var piece =  base.GetPiece (x, y);
			if(piece == null)
			{
				PieceStackButton button = bottomDock.Get(x, y) as PieceStackButton;
				if(button != null && button.StackCount > 0)
				{
					piece = new Piece(button.Type, board, perspective, -1);
					piece.IsAlive = false;
				}
			}
			return piece;
		}
	}
}
