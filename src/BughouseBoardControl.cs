/*
 * Draws a bughouse table as two boards side by side with a one-square gap between them, plus four
 * docks of reserve-piece stack buttons, one row per player. Board events keep the stack counts
 * current: a predicted capture hands the piece to the attacker's partner and adds it to that
 * partner's stack, a revoked capture takes it back out, and a placed piece removes one from its
 * owner's stack. Buttons ask to be repainted by adding themselves to a shared queue, which OnPaint
 * draws and then empties. The perspective decides which player's stacks fill which dock, how
 * squares are flipped and which half of the board the user may move on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tempest.Client
{
	class BughouseBoardControl : BoardControl
	{

		Interface.Dock topLeftDock, bottomLeftDock, topRightDock, bottomRightDock;
		/// <summary>
		/// Indexed as [player position][slot]; slots 0 to 4 hold pawn, knight, bishop, rook and
		/// queen, the same order GetButton uses.
		/// </summary>
		Interface.PieceStackButton[][] buttons = new Tempest.Client.Interface.PieceStackButton[4][];
		/// <summary>
		/// Filled by each button's PaintRequested handler and drained by OnPaint; a button that
		/// asks twice before the next paint is listed, and painted, twice.
		/// </summary>
		System.Collections.Generic.List<Interface.PieceStackButton> buttonPaintQueue = new System.Collections.Generic.List<Interface.PieceStackButton>();


		public BughouseBoardControl(Board board, Player me)
			: base(board, me)
		{
			topLeftDock = new Tempest.Client.Interface.Dock(this);
			bottomLeftDock = new Tempest.Client.Interface.Dock(this);
			topRightDock = new Tempest.Client.Interface.Dock(this);
			bottomRightDock = new Tempest.Client.Interface.Dock(this);
			topLeftDock.Layout = Tempest.Client.Interface.DockLayout.RightToLeft;
			bottomLeftDock.Layout = Tempest.Client.Interface.DockLayout.LeftToRight;
			topRightDock.Layout = Tempest.Client.Interface.DockLayout.RightToLeft;
			bottomRightDock.Layout = Tempest.Client.Interface.DockLayout.LeftToRight;
			rightPadding = 120;
			extraTopSquares = 1;
			extraBottomSquares = 1;
			extraRightSquares = 1;
			topPadding = 12;
			bottomPadding = 12;

			for (int i = 0; i < buttons.Length; i++)
			{
				// Five slots per player, one per piece type that can be held in reserve; kings get
				// no stack.
				buttons[i] = new Tempest.Client.Interface.PieceStackButton[5];
			}

			// Buttons are built before the docks are filled, since ArrangeDocks reads these
			// arrays; a later CreateButtons replaces every button object, and the docks keep the
			// old ones until ArrangeDocks runs again.
			CreateButtons();
			board.Initialized += new BoardEventDelegate(board_Initialized);
			board.CapturePredicted += new PieceEventDelegate(board_CapturePredicted);
			board.CaptureRevoked += new PieceEventDelegate(board_CaptureRevoked);
			board.CaptureConfirmed += new PieceEventDelegate(board_CaptureConfirmed);
			board.PiecePlaced += new PieceEventDelegate(board_PiecePlaced);
			board.PlaceablePieceReceived += new PlaceablePieceReceivedDelegate(board_PlaceablePieceReceived);
		}


		/// <summary>
		/// Positions 0 and 2 form team 0 and every other position team 1, matching the pairs
		/// GetPartner returns.
		/// </summary>
		public override int GetTeam(int position, int teamConfiguration)
		{
			if (position == Player.Position0 || position == Player.Position2)
			{
				return 0;
			}

			return 1;
		}


		protected override void InitializeControls()
		{
			base.InitializeControls();

			// One Sit button per seat, indexed by player position; ArrangePlayerButtons sizes and
			// places them.
			playerButtons = new Button[4];

			for (int i = 0; i < playerButtons.Length; i++)
			{
				playerButtons[i] = new Button();
				playerButtons[i].Text = "Sit";
			}

			this.Controls.AddRange(playerButtons);
		}


		void CreateButtons()
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				// The player index picks the piece colour, so each player's stack shows pieces in
				// that player's graphics.
				buttons[i][0] = new Interface.PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(Tempest.Messages.PieceType.Pawn, i)), Tempest.Messages.PieceType.Pawn);
				buttons[i][1] = new Interface.PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(Tempest.Messages.PieceType.Knight, i)), Tempest.Messages.PieceType.Knight);
				buttons[i][2] = new Interface.PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(Tempest.Messages.PieceType.Bishop, i)), Tempest.Messages.PieceType.Bishop);
				buttons[i][3] = new Interface.PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(Tempest.Messages.PieceType.Rook, i)), Tempest.Messages.PieceType.Rook);
				buttons[i][4] = new Interface.PieceStackButton(new GdiBitmap(PieceGraphics.GetPieceGraphic(Tempest.Messages.PieceType.Queen, i)), Tempest.Messages.PieceType.Queen);

				foreach (Interface.PieceStackButton button in buttons[i])
				{
					button.BackColor = Color.Wheat;
					button.PaintRequested += delegate(Interface.PieceStackButton b) { buttonPaintQueue.Add(b); };
				}
			}
		}


		void board_Initialized(Board board)
		{
			CreateButtons();
		}


		/// <summary>
		/// Adds count pieces to the player's stack one at a time; a count of 0 adds nothing, and an
		/// unknown player or type finds no button and is ignored.
		/// </summary>
		void board_PlaceablePieceReceived(int player, Tempest.Messages.PieceType type, int count)
		{
			Interface.PieceStackButton button = GetButton(type, player);

			if (button != null)
			{
				while (count-- != 0)
				{
					button.Add();
				}
			}
		}


		/// <summary>
		/// Returns null for a player outside 0 to 3 or for a type with no slot, such as King, so
		/// every caller checks for null before using the button.
		/// </summary>
		Interface.PieceStackButton GetButton(Tempest.Messages.PieceType type, int player)
		{
			if (player < 0 || player >= buttons.Length)
			{
				return null;
			}

			switch (type)
			{
				case Tempest.Messages.PieceType.Pawn:
					return buttons[player][0];

				case Tempest.Messages.PieceType.Knight:
					return buttons[player][1];

				case Tempest.Messages.PieceType.Bishop:
					return buttons[player][2];

				case Tempest.Messages.PieceType.Rook:
					return buttons[player][3];

				case Tempest.Messages.PieceType.Queen:
					return buttons[player][4];
			}

			return null;
		}


		void board_PiecePlaced(Piece piece)
		{
			// Looks up the stack by OriginalType, the same key CapturePredicted used when it added
			// the piece.
			Interface.PieceStackButton button = GetButton(piece.OriginalType, piece.Player);

			if (button != null)
			{
				button.Remove();
			}
		}


		/// <summary>
		/// Stores the piece's current owner and type in PreviousPlayer and PromotedType;
		/// CapturePredicted has already set these to the partner and to OriginalType, so the
		/// post-capture values are what get stored.
		/// </summary>
		void board_CaptureConfirmed(Piece piece)
		{
			if (piece.Type != Messages.PieceType.King)
			{
				piece.PreviousPlayer = piece.Player;
				piece.PromotedType = piece.Type;
			}
		}


		/// <summary>
		/// Gives a captured piece to the attacker's partner. Type falls back to OriginalType, so a
		/// promoted pawn goes into the pawn stack. Example: an attacker at Position1 sends the
		/// piece to Position3's stack.
		/// </summary>
		void board_CapturePredicted(Piece piece)
		{
			if (piece.Type != Messages.PieceType.King)
			{
				// An AttackerId of -1 means no attacker is known, so there is no partner to
				// credit.
				if (piece.AttackerId == -1)
				{
					return;
				}

				Piece attacker = board.GetPiece(piece.AttackerId);

				if (attacker != null)
				{
					piece.Player = GetPartner(attacker.Player);
					piece.Type = piece.OriginalType;
					Interface.PieceStackButton button = GetButton(piece.OriginalType, GetPartner(attacker.Player));

					if (button != null)
					{
						button.Add();
					}
				}
			}
		}


		/// <summary>
		/// Pairs 0 with 2 and 1 with 3; any value other than Position0, Position2 or Position1 maps
		/// to Position1.
		/// </summary>
		int GetPartner(int position)
		{
			if (position == Player.Position0)
			{
				return Player.Position2;
			}
			else if (position == Player.Position2)
			{
				return Player.Position0;
			}
			else if (position == Player.Position1)
			{
				return Player.Position3;
			}
			else
			{
				return Player.Position1;
			}
		}


		void board_CaptureRevoked(Piece piece)
		{
			// Kings never enter a stack, so a revoked king capture has nothing to undo.
			if (piece.Type != Messages.PieceType.King)
			{
				if (piece.AttackerId == -1)
				{
					return;
				}

				Piece attacker = board.GetPiece(piece.AttackerId);
				// Undoes CapturePredicted using the owner and type saved when the capture was
				// predicted; the stack taken from is the same partner stack that received the
				// piece.
				piece.Player = piece.PreviousPlayer;
				piece.Type = piece.PromotedType;
				// As in CapturePredicted, an attacker that is no longer on the board leaves the
				// stacks alone.
				Interface.PieceStackButton button = attacker == null ? null : GetButton(piece.OriginalType, GetPartner(attacker.Player));

				if (button != null)
				{
					button.Remove();
				}
			}
		}


		/// <summary>
		/// Docks are drawn first, then the queued bitmaps through one shared GdiContext, then the
		/// counts as text so they land on top of the bitmaps. Clearing the queue means each request
		/// is painted once, and the base class paints last.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			topLeftDock.Paint(e.Graphics);
			bottomLeftDock.Paint(e.Graphics);
			topRightDock.Paint(e.Graphics);
			bottomRightDock.Paint(e.Graphics);
            using (var context = new GdiContext(e.Graphics))
            {
                foreach (Interface.PieceStackButton button in buttonPaintQueue)
                {
					button.PaintBitmap(context);
                }
            }

			foreach (Interface.PieceStackButton button in buttonPaintQueue)
			{
				button.PaintText(e.Graphics);
			}

			buttonPaintQueue.Clear();
			base.OnPaint(e);
		}


		protected override void PaintOriginSquare(PaintEventArgs e)
		{
			// A dead dragging piece is the temporary piece GetPiece builds for a stack, so its
			// origin is outlined on the stack button instead of on a board square.
			if (draggingPiece != null)
			{
				if (draggingPiece.IsAlive)
				{
					base.PaintOriginSquare(e);
				}
				else
				{
					Interface.PieceStackButton button = GetButton(draggingPiece.Type, draggingPiece.Player);

					if (button != null)
					{
						using (Pen pen = new Pen(Color.Aqua, 3))
							e.Graphics.DrawRectangle(pen, button.X, button.Y, button.Width, button.Height);
					}
				}
			}
		}


		/// <summary>
		/// Adds the buttons in slot order, pawn to queen; the dock's Layout decides whether that
		/// runs left to right or right to left.
		/// </summary>
		void FillDock(Interface.Dock dock, Interface.PieceStackButton[] buttons)
		{
			foreach (Interface.PieceStackButton button in buttons)
			{
				dock.Add(button);
			}
		}


		void SetButtonSizes()
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				foreach (Interface.PieceStackButton button in buttons[i])
				{
					// Buttons are square and match the board's squares, so a change to squareSize
					// needs ArrangeDocks to run again.
					button.Width = button.Height = squareSize;
				}
			}
		}


		protected override void ArrangeUI()
		{
			ArrangeDocks();
			ArrangePlayerButtons();

			// Places the side buttons 24 pixels past the right board edge plus one square for the
			// gap between the boards.
			int x = 24 + boardXOffset + squareSize * board.Width + squareSize;

			startGameButton.Size = new Size(96, 24);
			offerDrawButton.Size = new Size(96, 24);
			resignButton.Size = new Size(96, 24);
			standUpButton.Size = new Size(96, 24);
			leaveTableButton.Size = new Size(96, 24);
			settingsButton.Size = new Size(96, 24);

			int height = board.Height * squareSize;
			// Centres the button column on the board. Example: squareSize 40 and board.Height 8
			// give height 320 and topY of boardYOffset plus 74. Each following button sits 24
			// pixels lower plus a gap that alternates between 8 and 2.
			int topY = boardYOffset + height / 2 - 86;

			startGameButton.Location = new Point(x, topY);
			offerDrawButton.Location = new Point(x, topY + 24 + 8);
			resignButton.Location = new Point(x, topY + 24 + 8 + 24 + 2);
			standUpButton.Location = new Point(x, topY + 24 + 8 + 24 + 2 + 24 + 8);
			leaveTableButton.Location = new Point(x, topY + 24 + 8 + 24 + 2 + 24 + 8 + 24 + 2);
			settingsButton.Location = new Point(x, topY + 24 + 8 + 24 + 2 + 24 + 8 + 24 + 2 + 24 + 8);
		}


		protected void ArrangePlayerButtons()
		{
			// Returns while the docks are still null, which is only before the constructor body
			// has run.
			if (topLeftDock == null)
			{
				return;
			}

			playerButtons[0].Size = new Size(2 * squareSize, squareSize);
			playerButtons[1].Size = new Size(2 * squareSize, squareSize);
			playerButtons[2].Size = new Size(2 * squareSize, squareSize);
			playerButtons[3].Size = new Size(2 * squareSize, squareSize);

			// Any perspective at or below Position0, or Position2, puts seats 0 and 2 at the
			// bottom; perspectives 1 and 3 put seats 3 and 1 at the bottom, so the viewer's own
			// seat is always near them.
			if (perspective <= Player.Position0 || perspective == Player.Position2)
			{
				playerButtons[0].Location = new Point(boardXOffset, bottomLeftDock.Y);
				playerButtons[2].Location = new Point(boardXOffset + board.Width * squareSize - squareSize, bottomRightDock.Y);
				playerButtons[1].Location = new Point(boardXOffset, topLeftDock.Y);
				playerButtons[3].Location = new Point(boardXOffset + board.Width * squareSize - squareSize, topRightDock.Y);
			}
			else if (perspective == Player.Position1 || perspective == Player.Position3)
			{
				playerButtons[3].Location = new Point(boardXOffset, bottomLeftDock.Y);
				playerButtons[1].Location = new Point(boardXOffset + board.Width * squareSize - squareSize, bottomRightDock.Y);
				playerButtons[2].Location = new Point(boardXOffset, topLeftDock.Y);
				playerButtons[0].Location = new Point(boardXOffset + board.Width * squareSize - squareSize, topRightDock.Y);
			}
		}


		protected void ArrangeDocks()
		{
			if (topLeftDock == null)
			{
				return;
			}

			// Clearing first lets this run on every layout change without adding the same buttons
			// twice.
			topLeftDock.Clear();
			bottomLeftDock.Clear();
			topRightDock.Clear();
			bottomRightDock.Clear();

			// Each bottom dock holds the stack of a player whose seat button sits at that corner,
			// matching ArrangePlayerButtons.
			if (perspective <= Player.Position0 || perspective == Player.Position2)
			{
				FillDock(topLeftDock, buttons[1]);
				FillDock(bottomLeftDock, buttons[0]);
				FillDock(topRightDock, buttons[3]);
				FillDock(bottomRightDock, buttons[2]);
			}
			else
			{
				FillDock(topLeftDock, buttons[2]);
				FillDock(bottomLeftDock, buttons[3]);
				FillDock(topRightDock, buttons[0]);
				FillDock(bottomRightDock, buttons[1]);
			}

			SetButtonSizes();
			// The left docks start three squares in and span five squares, so they cover columns 3
			// to 7 of the left board.
			bottomLeftDock.X = boardXOffset + 3 * squareSize;
			bottomLeftDock.Width = 5 * squareSize;
			bottomLeftDock.Height = squareSize;
			bottomLeftDock.Y = boardYOffset + squareSize * board.Height + 12;
			topLeftDock.X = boardXOffset + 3 * squareSize;
			topLeftDock.Width = 5 * squareSize;
			topLeftDock.Height = squareSize;
			topLeftDock.Y = boardYOffset - topLeftDock.Height - 12;
			// The right docks start one gap square past half the board width; with board.Width 16
			// that is 1 + 8 = 9 squares from boardXOffset, the first column of the right board.
			bottomRightDock.X = boardXOffset + squareSize + squareSize * (board.Width / 2);
			bottomRightDock.Width = 5 * squareSize;
			bottomRightDock.Height = squareSize;
			bottomRightDock.Y = boardYOffset + squareSize * board.Height + 12;
			topRightDock.X = boardXOffset + squareSize + squareSize * (board.Width / 2);
			topRightDock.Width = 5 * squareSize;
			topRightDock.Height = squareSize;
			topRightDock.Y = boardYOffset - topRightDock.Height - 12;
			bottomRightDock.PerformLayout();
			topRightDock.PerformLayout();
			topLeftDock.PerformLayout();
			bottomLeftDock.PerformLayout();
		}


		/// <summary>
		/// Perspectives 0 and 3 may move only in columns below 8, and 2 and 1 only in columns 8 and
		/// above; any other perspective is not restricted.
		/// </summary>
		protected override bool CanMoveToSquare(int x, int y)
		{
			if (perspective == Player.Position0 && x >= 8)
			{
				return false;
			}
			else if (perspective == Player.Position2 && x <= 7)
			{
				return false;
			}
			else if (perspective == Player.Position3 && x >= 8)
			{
				return false;
			}
			else if (perspective == Player.Position1 && x <= 7)
			{
				return false;
			}

			return true;
		}

		protected override Point TransformSquare(int column, int row, int perspective)
		{
			if (perspective <= Player.Position0 || perspective == Player.Position2)
			{
				// Perspectives at or below Position0, and Position2, flip rows only. Example with
				// board.Height 8: row 0 becomes row 7.
				row = board.Height - row - 1;
			}
			else
			{
				// Perspectives 1 and 3 flip columns instead; with board.Width 16, column 0 becomes
				// column 15, so the two boards swap sides.
				column = board.Width - column - 1;
			}

			return new Point(column, row);
		}


		protected override Point GetSquareScreenPosition(int x, int y)
		{
			int pixelX = (x * squareSize) + boardXOffset, pixelY = (y * squareSize) + boardYOffset;

			// Columns 8 and above are shifted one square right to leave the gap. Example:
			// squareSize 40 and x 8 give pixelX = boardXOffset + 360.
			if (x >= 8)
			{
				pixelX += squareSize;
			}

			return new Point(pixelX, pixelY);
		}


		protected override Point GetSquare(int pixelX, int pixelY)
		{
			if (pixelX < boardXOffset || pixelY < boardYOffset)
			{
				return new Point(-1, -1);
			}

			int x = (pixelX - boardXOffset) / squareSize;
			int y = (pixelY - boardYOffset) / squareSize;

			// Pixel column 8 is the gap, so a click there hits no square; columns from 9 on drop
			// by one to undo the shift in GetSquareScreenPosition.
			if (x == 8)
			{
				return new Point(-1, -1);
			}
			else if (x >= 9)
			{
				--x;
			}

			if (x < 0 || x >= board.Width || y < 0 || y >= board.Height)
			{
				return new Point(-1, -1);
			}

			return new Point(x, y);
		}


		protected override Piece GetPiece(int x, int y)
		{
			Piece ret = base.GetPiece(x, y);

			if (ret == null)
			{
				Interface.PieceStackButton button;

				// Reads the viewer's own stack: bottomLeftDock holds stack 0 or 3 and
				// bottomRightDock holds stack 2 or 1, as ArrangeDocks fills them.
				if (perspective == Player.Position0 || perspective == Player.Position3)
				{
					button = bottomLeftDock.Get(x, y) as Interface.PieceStackButton;
				}
				else
				{
					button = bottomRightDock.Get(x, y) as Interface.PieceStackButton;
				}

				if (button != null && button.StackCount > 0)
				{
					// A temporary piece with id -1 and IsAlive false stands for a drop from the
					// stack; PaintOriginSquare relies on IsAlive being false to outline the
					// button.
					ret = new Piece(button.Type, board, perspective, -1);
					ret.IsAlive = false;
				}
			}

			return ret;
		}


		protected override void OnPieceMoveFinished(Piece piece)
		{
			// A pawn reaching the far row is promoted to queen: the last row for positions 0 and
			// 2, row 0 for positions 1 and 3.
			if (piece.Type == Tempest.Messages.PieceType.Pawn)
			{
				if (piece.Player == Player.Position0 || piece.Player == Player.Position2)
				{
					if (piece.Y == board.Height - 1)
					{
						piece.Type = Tempest.Messages.PieceType.Queen;
					}
				}
				else if (piece.Player == Player.Position1 || piece.Player == Player.Position3)
				{
					if (piece.Y == 0)
					{
						piece.Type = Tempest.Messages.PieceType.Queen;
					}
				}

				if (piece.Type == Tempest.Messages.PieceType.Queen)
				{
					// PromotedType records the promotion while OriginalType stays Pawn, so a later
					// capture returns the piece to the pawn stack.
					piece.PromotedType = Tempest.Messages.PieceType.Queen;
				}
			}
		}
	}
}
