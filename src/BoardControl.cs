/*
 * Provides the base Windows Forms control for a board game with up to four seats and seat-relative
 * views. It turns mouse clicks and drags into piece move or place requests, turns button clicks
 * into seat, ready, draw, resign and leave requests, and raises each one as an event. It draws the
 * board, pieces, move-delay bars, moving pieces, the dragged piece and a result message. Squares
 * pass between three spaces: pixels, view squares (GetSquare, GetSquareScreenPosition) and board
 * squares (TransformSquare with the current perspective). The constructor, UpdateUI and OnResize
 * recompute squareSize and the offsets. From OnGameStarted until a game-over status or Dispose,
 * Application.Idle drives board.Update and repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Tempest.Client
{
	public abstract class BoardControl : UserControl
	{
		public event PieceMoveRequestDelegate PieceMoveRequested;
		public event PiecePlaceRequestDelegate PiecePlaceRequested;
		public event ReadyStateChangedDelegate ReadyStateChanged;
		public event SitRequestDelegate SitRequest;
		public event StandRequestDelegate StandRequest;
		public event LeaveRequestDelegate LeaveRequest;
		public event ResignRequestDelegate ResignRequest;
		public event DrawRequestDelegate DrawRequest;
		public event SettingsPressedDelegate SettingsPressed;

		protected Board board;
		protected Player me;
		protected int preferredSquareSize = 256;
		protected int squareSize = 48;
		protected int perspective; // seat position the board is drawn from
		protected Piece draggingPiece;
		/// <summary>
		/// Pixel position of the cursor while a piece is held; the drag preview is centred on it
		/// and the target outline is taken from it.
		/// </summary>
		protected Point draggingPieceLocation;
		/// <summary>
		/// True from the press until the pointer leaves the piece's own square. While it stays
		/// true, a release on the origin square is not treated as a drop, which lets click-click
		/// selection keep the piece.
		/// </summary>
		protected bool draggingPieceSelected;
		protected bool isReady;
		/// <summary>
		/// Cleared when the board reports that the player at the current perspective was killed.
		/// While false, OnMouseDown will not pick up pieces.
		/// </summary>
		protected bool isAlive;
		protected bool drawOffered;
		protected int boardXOffset;
		protected int boardYOffset;
		protected string winnerText;
		protected abstract void ArrangeUI();

		/// <summary>
		/// Pixel margins that CalculateBoardLayout keeps free around the board.
		/// </summary>
		protected int leftPadding = 0;
		protected int rightPadding = 0;
		protected int topPadding = 0;
		protected int bottomPadding = 0;

		/// <summary>
		/// Margins measured in squares rather than pixels, so they scale with squareSize; they take
		/// part in both the square-size division and the centring.
		/// </summary>
		protected int extraLeftSquares = 0;
		protected int extraRightSquares = 0;
		protected int extraTopSquares = 0;
		protected int extraBottomSquares = 0;

		public virtual int NumTeams { get { return 2; } }

		protected Button[] playerButtons;
		protected Button startGameButton;
		protected Button offerDrawButton;
		protected Button resignButton;
		protected Button standUpButton;
		protected Button leaveTableButton;
		protected Button settingsButton;

		public BoardControl(Board board, Player me)
		{
			this.board = board;
			this.me = me;
			// Spectators default to view 0. A seated user sees the board from their own seat.
			this.perspective = 0;
			if (me.IsSeated)
				perspective = me.Position;
			this.isReady = false;
			// The controls exist before the designer settings, which can already resize and
			// arrange the board.
			this.InitializeControls();
			InitializeComponent(); // only handles non-gameplay components

			this.Dock = DockStyle.Fill;
			this.PerformLayout();

			int index = 0;
			foreach (Button bu in playerButtons)
			{
				// The seat index stored in Tag is what playerButton_Click reads back as the
				// requested position.
				bu.Tag = index;
				bu.Click += new EventHandler(playerButton_Click);
				index++;
			}
			startGameButton.Click += new EventHandler(startGameButton_Click);
			standUpButton.Click += new EventHandler(standUpButton_Click);
			leaveTableButton.Click += new EventHandler(leaveTableButton_Click);
			resignButton.Click += new EventHandler(resignButton_Click);
			offerDrawButton.Click += new EventHandler(offerDrawButton_Click);
			settingsButton.Click += new EventHandler(settingsButton_Click);
			board.PlayerKilled += new BoardPlayerEventDelegate(board_PlayerKilled);
			board.CapturePredicted += new PieceEventDelegate(board_CapturePredicted);
			board.MoveFinished += new PieceEventDelegate(OnPieceMoveFinished);
			// The board is initialized before the first layout, because CalculateBoardLayout
			// divides by board.Width and board.Height.
			this.board.Initialize();
			this.CalculateBoardLayout(this, out squareSize, out boardXOffset, out boardYOffset);
			this.ArrangeUI();
			this.UpdateUI();
		}

		/// <summary>
		/// Only clears the flag: no ReadyStateChanged is raised and the button label changes on the
		/// next UpdateUI.
		/// </summary>
		public void Unready()
		{
			isReady = false;
		}

		protected virtual void InitializeControls()
		{
			// Only Leave Table and Settings start enabled; UpdateUI enables the rest according to
			// whether the user is seated and the game is active.
			startGameButton = CreateButton("Start Game", false);
			startGameButton.FlatStyle = FlatStyle.Standard;
			offerDrawButton = CreateButton("Offer Draw", false);
			resignButton = CreateButton("Resign", false);
			standUpButton = CreateButton("Stand Up", false);
			leaveTableButton = CreateButton("Leave Table", true);
			settingsButton = CreateButton("Settings", true);
			this.Controls.AddRange(new Control[] { startGameButton, offerDrawButton, resignButton, standUpButton, leaveTableButton, settingsButton });
		}

		private Button CreateButton(string text, bool enabled)
		{
			Button button = new Button();
			// Fixed initial size; ArrangeUI in the subclass places the buttons.
			button.Size = new Size(64, 24);
			button.Text = text;
			button.Enabled = enabled;
			return button;
		}

		protected virtual Piece GetPiece(int x, int y)
		{
			// Resolves the piece under a pixel by going from pixel to view square to board square.
			// A miss gives (-1,-1), which perspective 0 maps to (-1, Height), so the range check
			// below rejects it as well.
			if (x < boardXOffset || y < boardYOffset)
				return null;
			Point square = TransformSquare(GetSquare(x, y), perspective);
			if (square.X < 0 || square.Y < 0 || square.X >= board.Width || square.Y >= board.Height)
				return null;
			return board.GetPiece(square.X, square.Y);
		}

		protected virtual Point GetSquare(int pixelX, int pixelY)
		{
			// This test is needed because integer division truncates toward zero: a pixel 20 left
			// of the offset gives -20/48 = 0 and would otherwise land in column 0.
			if (pixelX < boardXOffset || pixelY < boardYOffset)
				return new Point(-1, -1);
			// Example: squareSize 48, boardXOffset 10, pixelX 110 gives (110-10)/48 = column 2.
			int column = (pixelX - boardXOffset) / squareSize;
			int row = (pixelY - boardYOffset) / squareSize;
			if (column < 0 || column >= board.Width || row < 0 || row >= board.Height)
				return new Point(-1, -1);
			return new Point(column, row);
		}

		protected Point GetSquareScreenPosition(Point square)
		{
			return this.GetSquareScreenPosition(square.X, square.Y);
		}

		protected virtual Point GetSquareScreenPosition(int x, int y)
		{
			// Returns the top-left pixel of a view square; view square (2,1) with squareSize 48
			// and offsets (10,0) gives (106,48).
			return new Point(x * squareSize + boardXOffset, y * squareSize + boardYOffset);
		}

		protected virtual Point TransformSquare(Point square, int perspective)
		{
			return TransformSquare(square.X, square.Y, perspective);
		}

		protected virtual Point TransformSquare(int column, int row, int perspective)
		{
			// Maps between view and board squares for a seat. Any perspective at or below
			// Player.Position0 takes the first branch, and one matching none of the four leaves
			// the square unchanged. On a square board each case undoes itself, which is why
			// painting (board to view) and input (view to board) use the same call.
			if (perspective <= Player.Position0)
			{
				// Flips rows only, so on an 8-high board view row 7 is board row 0 and board row 0
				// is drawn at the bottom.
				row = board.Height - row - 1;
			}
			else if (perspective == Player.Position1)
			{
				column = board.Width - column - 1;
			}
			else if (perspective == Player.Position2)
			{
				// Swaps the axes and mirrors both: on an 8x8 board, (column 0, row 2) becomes
				// (column 5, row 7).
				int newRow = board.Height - column - 1;
				int newColumn = board.Width - row - 1;
				row = newRow;
				column = newColumn;
			}
			else if (perspective == Player.Position3)
			{
				// A plain transposition: (3,5) becomes (5,3).
				int oldColumn = column;
				column = row;
				row = oldColumn;
			}
			return new Point(column, row);
		}

		protected virtual void CalculateBoardLayout(Control control, out int squareSize, out int xOffset, out int yOffset)
		{
			// Squares are sized to fit the space left after the padding in both directions, the
			// extra squares are counted as board squares, and the result is capped by
			// Settings.MaxSquareSize.
			int widthSize = (this.ClientSize.Width - leftPadding - rightPadding) / (board.Width + extraLeftSquares + extraRightSquares);
			int heightSize = (this.ClientSize.Height - topPadding - bottomPadding) / (board.Height + extraTopSquares + extraBottomSquares);
			squareSize = Math.Min(Math.Min(widthSize, heightSize), Settings.MaxSquareSize);
			int boardWidth = squareSize * board.Width;
			int boardHeight = squareSize * board.Height;
			// Centres the board in the space left after padding and extra squares; left and top
			// margins push it right and down. Example: 500x400 client, 8x8 board, no margins:
			// widths give 62 and heights give 50, so squareSize is 50 (if the cap is larger),
			// xOffset is (500-400)/2 = 50 and yOffset is 0.
			xOffset = (this.ClientSize.Width - boardWidth - rightPadding - squareSize * extraRightSquares + leftPadding + squareSize * extraLeftSquares) / 2;
			yOffset = (this.ClientSize.Height - boardHeight - bottomPadding - squareSize * extraBottomSquares + topPadding + squareSize * extraTopSquares) / 2;
		}

		/* GetTeam:
		 * Get the team number for a seat position.
		 * By default every position is its own team, but overridable.
		*/
		public virtual int GetTeam(int position, int teamConfiguration)
		{
			return position;
		}

		private void board_CapturePredicted(Piece piece)
		{
			// Drops the held piece once the board predicts its capture, so neither mouse handler
			// can send a request for it afterwards.
			if (piece == draggingPiece)
			{
				draggingPiece = null;
				draggingPieceSelected = false;
			}
		}

		private void board_PlayerKilled(int player)
		{
			// Compares against the view seat, not me.Position; for a seated user the two start out
			// equal.
			if (player == perspective)
				isAlive = false;
		}

		private void settingsButton_Click(object sender, EventArgs e)
		{
			if (SettingsPressed != null)
				SettingsPressed(this);
		}

		private void offerDrawButton_Click(object sender, EventArgs e)
		{
			// Toggles, so a second click withdraws the offer; the event carries the new state.
			drawOffered = !drawOffered;
			if (DrawRequest != null)
				DrawRequest(this, drawOffered);
			this.UpdateUI();
		}

		private void resignButton_Click(object sender, EventArgs e)
		{
			if (ResignRequest != null)
				ResignRequest(this);
		}

		private void leaveTableButton_Click(object sender, EventArgs e)
		{
			if (LeaveRequest != null)
				LeaveRequest(this);
		}

		public void UpdateUI()
		{
			// Recomputes the layout, relabels the seat buttons, then enables the controls for the
			// user's seated and active state. The layout is suspended so the buttons are
			// rearranged in one pass.
			this.SuspendLayout();
			this.CalculateBoardLayout(this, out this.squareSize, out boardXOffset, out boardYOffset);
			// update player buttons
			bool[] seatTaken = new bool[playerButtons.Length];
			foreach (Player player in board.Lobby.Players)
			{
				if (player.IsSeated && player.Position >= 0 && player.Position < playerButtons.Length)
				{
					playerButtons[player.Position].Text = player.IsReady ? player.Name + "\n(Ready)" : player.Name + "\n(" + GetPlayerColor(player.Position) + ")";
					seatTaken[player.Position] = true;
				}
			}
			for (int i = 0; i < seatTaken.Length; i++)
			{
				// Every seat button is disabled while the user is seated, so switching seats needs
				// a Stand Up first.
				if (me.IsSeated)
					playerButtons[i].Enabled = false;
				else
					playerButtons[i].Enabled = true;
				if (!seatTaken[i])
					playerButtons[i].Text = "Sit\n(" + GetPlayerColor(i) + ")";
			}

			if (me.IsSeated)
			{
				startGameButton.Enabled = true;
				standUpButton.Enabled = true;
				if (board.IsActive)
				{
					startGameButton.Enabled = false;
					resignButton.Enabled = true;
					offerDrawButton.Enabled = true;
				}
				else
				{
					startGameButton.Enabled = true;
					resignButton.Enabled = false;
					offerDrawButton.Enabled = false;
				}
			}
			else
			{
				startGameButton.Enabled = false;
				standUpButton.Enabled = false;
				resignButton.Enabled = false;
				offerDrawButton.Enabled = false;
				// A user who is not seated cannot stay ready, so the flag is dropped here.
				this.isReady = false;
			}

			if (isReady)
				startGameButton.Text = "(Ready)";
			else
				startGameButton.Text = "Start Game";
			if (drawOffered)
				offerDrawButton.Text = "(Draw Offered)";
			else
				offerDrawButton.Text = "Offer Draw";

			ArrangeUI();
			this.ResumeLayout();
			this.Invalidate();
		}

		private string GetPlayerColor(int position)
		{
			switch (position)
			{
				case 0: return "white";
				case 1: return "black";
				case 2: return "green";
				case 3: return "red";
				default: return "unknown";
			}
		}

		private bool IsSeatTaken(int position)
		{
			// Matches any lobby player whose Position equals the seat, without the IsSeated test
			// used in UpdateUI.
			foreach (Player player in board.Lobby.Players)
			{
				if (player.Position == position)
					return true;
			}
			return false;
		}

		private void playerButton_Click(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			int position = (int)button.Tag;
			// The view switches before the check, so a standing user who clicks a taken seat
			// watches from that side instead of sending a sit request; UpdateUI then repaints from
			// the new perspective.
			this.perspective = position;
			if (!me.IsSeated && IsSeatTaken(position))
			{
				// don't allow locked seats to be sat-upon.
				this.UpdateUI();
				ArrangeUI();
				return;
			}
			if (SitRequest != null)
				SitRequest(this, position);
		}

		private void startGameButton_Click(object sender, EventArgs e)
		{
			// The label is refreshed before listeners hear of the new state.
			isReady = !isReady;
			this.UpdateUI();
			if (ReadyStateChanged != null)
				ReadyStateChanged(this, isReady);
		}

		private void standUpButton_Click(object sender, EventArgs e)
		{
			if (StandRequest != null)
				StandRequest(this);
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			// Yields the rest of the time slice, then advances the board and repaints on each idle
			// pass so animations and delay bars keep moving.
			System.Threading.Thread.Sleep(0);
			board.Update();
			this.Invalidate();
		}

		override protected void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Input is ignored unless a game is running and the user is seated.
			if (!board.IsActive || !me.IsSeated)
				return;
			if (e.Button == MouseButtons.Right)
			{
				// A right click cancels any held piece.
				this.draggingPiece = null;
				this.draggingPieceSelected = false;
				this.Invalidate();
			}
			else if (e.Button == MouseButtons.Left)
			{
				bool cancelled = false;
				// A piece is already held from a click-click selection: a click on another square
				// sends the move, and a click on its own square cancels it. Either way the
				// selection is cleared.
				if (draggingPiece != null)
				{
					Point dest = TransformSquare(GetSquare(e.X, e.Y), perspective);
					if ((dest.X != draggingPiece.X) || (dest.Y != draggingPiece.Y))
						MovePieceToBoardCoordinate(draggingPiece, dest.X, dest.Y);
					else
						cancelled = true;
					this.draggingPiece = null;
					this.draggingPieceSelected = false;
					this.Invalidate();
				}
				// After a move is sent, the same click can also pick up a piece of this seat on
				// the clicked square; a cancel does not re-pick the piece.
				if (!cancelled && isAlive)
				{
					draggingPiece = GetPiece(e.X, e.Y);
					if (draggingPiece != null)
					{
						// Only pieces of the seat being viewed can be taken.
						if (draggingPiece.Player != this.perspective)
						{
							draggingPiece = null;
							return;
						}
						draggingPieceLocation = new Point(e.X, e.Y);
						draggingPieceSelected = true;
					}
				}
			}
		}

		override protected void OnMouseMove(MouseEventArgs e)
		{
			if (draggingPiece != null)
			{
				// Once the pointer has left the origin square the gesture counts as a drag, so the
				// release will drop the piece wherever it is.
				if (this.draggingPieceSelected && DraggingPieceMoved(e.X, e.Y))
					draggingPieceSelected = false;

				draggingPieceLocation.X = e.X;
				draggingPieceLocation.Y = e.Y;
				this.Invalidate();
			}
		}

		virtual protected bool DraggingPieceMoved(int x, int y)
		{
			// The pointer is compared in board squares. An off-board pointer transforms to an
			// out-of-range square and so always counts as moved.
			Point newSquare = TransformSquare(GetSquare(x, y), perspective);
			return (newSquare.X != draggingPiece.X) || (newSquare.Y != draggingPiece.Y);
		}

		override protected void OnMouseUp(MouseEventArgs e)
		{
			if (draggingPiece != null)
			{
				// Drops when released on another square, or after a drag that came back. Example:
				// a press and release on the same square with no drag sends nothing. The piece
				// then stays held only if Settings.UseClickClick is on, and the next OnMouseDown
				// completes the move.
				if (this.DraggingPieceMoved(e.X, e.Y) || !draggingPieceSelected)
				{
					Point newPosition = TransformSquare(GetSquare(e.X, e.Y), perspective);
					MovePieceToBoardCoordinate(draggingPiece, newPosition.X, newPosition.Y);
					draggingPiece = null;
					draggingPieceSelected = false;
					this.Invalidate();
				}
				if (!Settings.UseClickClick)
				{
					draggingPiece = null;
					draggingPieceSelected = false;
				}
			}
		}

		private void MovePieceToPixelCoordinate(Piece piece, int x, int y)
		{
			Point destination = TransformSquare(GetSquare(x, y), perspective);
			MovePieceToBoardCoordinate(piece, destination.X, destination.Y);
		}

		private void MovePieceToBoardCoordinate(Piece piece, int x, int y)
		{
			// Squares that are off the board or hidden by an override, such as the (-1, Height) a
			// miss produces, are ignored silently.
			if (!IsSquareVisible(x, y))
				return;

			// A piece that is not alive is placed rather than moved: only its type and the target
			// go out, in a PlaceRequest.
			if (!piece.IsAlive)
			{
				Messages.PlaceRequest placeRequest = new Messages.PlaceRequest();
				placeRequest.TargetX = x;
				placeRequest.TargetY = y;
				placeRequest.Type = piece.Type;
				if (PiecePlaceRequested != null)
					PiecePlaceRequested(this, placeRequest);
				return;
			}

			Messages.PieceMoveRequest moveRequest = new Messages.PieceMoveRequest();
			moveRequest.PieceId = draggingPiece.PieceId;
			moveRequest.TargetX = x;
			moveRequest.TargetY = y;
			moveRequest.LobbyId = board.LobbyId;
			if (PieceMoveRequested != null)
				PieceMoveRequested(this, moveRequest);
		}
		override protected void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Resizing changes the square size and offsets, so the buttons are rearranged and the
			// board redrawn.
			CalculateBoardLayout(this, out squareSize, out boardXOffset, out boardYOffset);
			ArrangeUI();
			this.Invalidate();
		}
		override protected void OnPaintBackground(PaintEventArgs e)
		{
			// The whole area is cleared to black; the board squares are painted over it in
			// OnPaint.
			e.Graphics.FillRectangle(Brushes.Black, e.ClipRectangle);
		}

		override protected void OnPaint(PaintEventArgs e)
		{
			// The paint order sets the layering: board, resting pieces with delay bars, moving
			// pieces, the half-transparent dragged piece, the target and origin outlines, and the
			// result text on top.
			this.PaintBoard(e);
			this.PaintStaticPieces(e);
			this.PaintMovingPieces(e);
			this.PaintDraggingPiece(e);
			this.PaintTargetSquare(e);
			this.PaintOriginSquare(e);
			this.PaintTextOverlay(e);
		}

		virtual public void OnGameStarted(Messages.GameStarted message)
		{
			// Clears the ready flag and the last result, then restarts the board clock at the
			// message's start time.
			isReady = false;
			winnerText = "";
			board.Initialize();
			board.Start(message.StartTime);
			UpdateUI();
			isAlive = true;
			// Only a start time of zero lays out fresh pieces and plays the start sound.
			if (message.StartTime == 0)
			{
				board.InitializePieces();
				if (Settings.EnableSounds)
					System.Media.SystemSounds.Exclamation.Play();
			}
			// Board updates and repaints are driven by the idle loop from here until game over or
			// Dispose removes the handler.
			Application.Idle += new EventHandler(Application_Idle);
		}

		public virtual void OnGameStatus(Messages.GameStatus message)
		{
			// At game over the board stops and the idle loop is detached, so updates and repaints
			// stop until the next OnGameStarted.
			if (message.GameOver)
			{
				board.Stop();
				Application.Idle -= new EventHandler(Application_Idle);
				this.drawOffered = false;
				draggingPiece = null;
				UpdateUI();
				SetWinnerText(message);
			}
			else
			{
				int index;
				bool[] teamDown = new bool[NumTeams];
				index = 0;
				// The index in the status list is used as the seat position and mapped to a team
				// through GetTeam; GetTeam must return a value below NumTeams.
				foreach (Messages.PlayerStatus ps in message.Status)
				{
					if (ps.Status == Messages.PlayerResult.Checkmate
						|| ps.Status == Messages.PlayerResult.Commoner
						|| ps.Status == Messages.PlayerResult.Check
						|| ps.Status == Messages.PlayerResult.Aborted)
					{
						teamDown[GetTeam(index, board.Lobby.TeamConfiguration)] = true;
					}
					index++;
				}
				//how many teams are down?
				int teamsDown = 0;
				foreach (bool down in teamDown)
				{
					if (down)
						teamsDown++;
				}
				// The game goes on only while fewer than NumTeams-1 teams are down. Then every
				// non-Okay player leaves the board. Example: with four teams and one checkmate, 1
				// < 3, so that player's pieces are removed.
				if (teamsDown < NumTeams - 1)
				{
					index = 0;
					foreach (Messages.PlayerStatus ps in message.Status)
					{
						if (ps.Status != Messages.PlayerResult.Okay)
							board.RemovePlayer(index);
						index++;
					}
				}
			}
			this.Invalidate();
		}

		private void SetWinnerText(Messages.GameStatus message)
		{
			int teamsDown = 0;
			bool[] teamDown = new bool[NumTeams];
			List<string> winners = new List<string>();
			int index = 0;
			// The first Draw ends the scan, so statuses after it are not collected.
			foreach (Messages.PlayerStatus ps in message.Status)
			{
				if (ps.Status == Messages.PlayerResult.Draw)
				{
					winnerText = "Draw";
					break;
				}
				else if (ps.Status == Messages.PlayerResult.Win)
				{
					Player player = board.Lobby.GetPlayer(ps.PlayerId);
					if (player != null)
						winners.Add(player.Name);
				}
				if (ps.Status == Messages.PlayerResult.Aborted)
					teamDown[GetTeam(index, me.Lobby.TeamConfiguration)] = true;
				index++;
			}
			if (winnerText != "Draw")
			{
				// One or two winners are named; three or more leave winnerText as it was.
				if (winners.Count == 1) winnerText = winners[0] + " wins!";
				else if (winners.Count == 2) winnerText = winners[0] + " and " + winners[1] + " win!";
			}
			foreach (bool down in teamDown)
			{
				if (down) teamsDown++;
			}
			// If at least NumTeams-1 teams aborted, "Aborted" replaces any winner or draw text;
			// with two teams a single abort is enough.
			if (teamsDown >= NumTeams - 1)
			{
				winnerText = "Aborted";
			}
		}

		virtual protected void PaintBoard(PaintEventArgs e)
		{
			Brush lightBrush = new SolidBrush(Color.Wheat);
			Brush darkBrush = new SolidBrush(Color.FromArgb(167, 128, 101));
			// Colours are chosen in board coordinates, so the pattern stays tied to the board
			// under any perspective. Board (0,0) is dark and each row starts on the opposite
			// colour.
			bool whiteSquare = false;
			for (int row = 0; row < board.Height; row++)
			{
				for (int column = 0; column < board.Width; column++)
				{
					Point square = TransformSquare(column, row, perspective);
					Point pos = GetSquareScreenPosition(square);
					// The visibility test uses board coordinates, so an override can hide squares,
					// which are then left black.
					if (IsSquareVisible(column, row))
						e.Graphics.FillRectangle((whiteSquare) ? lightBrush : darkBrush, pos.X, pos.Y, squareSize, squareSize);
					whiteSquare = !whiteSquare;
				}
				whiteSquare = !whiteSquare;
			}
			lightBrush.Dispose();
			darkBrush.Dispose();
		}

		virtual protected void PaintStaticPieces(PaintEventArgs e)
		{
			foreach (Piece piece in board.Pieces)
			{
				long time = board.GetServerTime(piece);
				// Paint move-delay indicators:
				if ((piece.MoveDelayStart + piece.MoveDelayDuration > time) && !piece.IsMoving && piece.IsAlive)
				{
					Point pos = GetSquareScreenPosition(TransformSquare(piece.X, piece.Y, perspective));
					// Height shrinks as the delay elapses (plus one to ensure nonzero-ness)
					int height = (int)(squareSize * (1 - (float)(time - piece.MoveDelayStart) / piece.MoveDelayDuration)) + 1;
					using (Brush delayBrush = new SolidBrush(Color.FromArgb(192, Color.Yellow)))
						e.Graphics.FillRectangle(
							delayBrush,
							pos.X, pos.Y + (squareSize - height), squareSize, height);
				}
			}
			using (GdiContext g = new GdiContext(e.Graphics))
				foreach (Piece piece in board.Pieces)
				{
					if ((!piece.IsMoving) && (piece.IsAlive))
					{
						long time = board.GetServerTime(piece);
						Point pos = GetSquareScreenPosition(TransformSquare(piece.X, piece.Y, perspective));
						GdiBitmap pieceImage = PieceGraphics.GetPieceGraphicGdi(piece.Type, piece.Player);
						if (pieceImage != null) g.Draw(pieceImage, pos.X, pos.Y, squareSize, squareSize);
					}
				}
		}

		virtual protected void PaintMovingPieces(PaintEventArgs e)
		{
			using (GdiContext g = new GdiContext(e.Graphics))
				foreach (Piece piece in board.MovingPieces)
				{
					if (piece.IsAlive)
					{
						long time = board.GetServerTime(piece);
						GdiBitmap pieceImage = PieceGraphics.GetPieceGraphicGdi(piece.Type, piece.Player);
						// Linear progress from the start square to the target, capped at 1 so a
						// late update does not overshoot. Example: progress 0.5, start x 50,
						// target x 146 gives x 98.
						float progress = (float)(time - piece.MoveStartingTime) / piece.MoveDuration;
						if (progress > 1.0f) progress = 1.0f;
						Point start = GetSquareScreenPosition(TransformSquare(piece.X, piece.Y, perspective));
						Point destination = GetSquareScreenPosition(TransformSquare(piece.TargetX, piece.TargetY, perspective));
						int x = start.X, y = start.Y;
						x += (int)(progress * (destination.X - start.X));
						y += (int)(progress * (destination.Y - start.Y));
						g.Draw(pieceImage, x, y, squareSize, squareSize);
					}
				}
		}

		virtual protected void PaintDraggingPiece(PaintEventArgs e)
		{
			if (draggingPiece != null)
			{
				e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				Bitmap pieceImage = PieceGraphics.GetPieceGraphic(draggingPiece.Type, draggingPiece.Player);
				System.Drawing.Imaging.ImageAttributes alphaMod = new System.Drawing.Imaging.ImageAttributes();
				System.Drawing.Imaging.ColorMatrix mx = new System.Drawing.Imaging.ColorMatrix();
				// Scales the image's alpha by 0.5 so the dragged piece is drawn half transparent,
				// centred on the cursor.
				mx.Matrix33 = 0.5f;
				alphaMod.SetColorMatrix(mx, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
				Rectangle destination = new Rectangle(
					draggingPieceLocation.X - squareSize / 2, draggingPieceLocation.Y - squareSize / 2,
					squareSize, squareSize);
				e.Graphics.DrawImage(pieceImage, destination, 0, 0, pieceImage.Width, pieceImage.Height, GraphicsUnit.Pixel, alphaMod);
				alphaMod.Dispose();
			}
		}

		virtual protected void PaintTargetSquare(PaintEventArgs e)
		{
			if (draggingPiece != null)
			{
				Pen pen = new Pen(Color.Aqua, 3.0f);
				// The outline uses the view square under the cursor, which passes straight to
				// GetSquareScreenPosition; CanMoveToSquare lets a subclass suppress it.
				Point square = GetSquare(draggingPieceLocation.X, draggingPieceLocation.Y);
				if (IsSquareVisible(square.X, square.Y))
					if (CanMoveToSquare(square.X, square.Y))
					{
						Point screenPos = GetSquareScreenPosition(square);
						e.Graphics.DrawRectangle(pen, screenPos.X, screenPos.Y, squareSize, squareSize);
					}
				pen.Dispose();
			}
		}

		virtual protected void PaintOriginSquare(PaintEventArgs e)
		{
			if (draggingPiece != null)
			{
				Pen pen = new Pen(Color.Aqua, 3.0f);
				// Outlines the square the held piece still stands on, mapped from board to view.
				Point pos = GetSquareScreenPosition(TransformSquare(draggingPiece.X, draggingPiece.Y, perspective));
				e.Graphics.DrawRectangle(pen, pos.X, pos.Y, squareSize, squareSize);
				pen.Dispose();
			}
		}

		virtual protected void PaintTextOverlay(PaintEventArgs e)
		{
			// Shown only between games and only when a result is set.
			if (!board.IsActive && winnerText != null && winnerText != "")
			{
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				// Text and outline scale with the square: at squareSize 48 the outline is 2
				// pixels, and neither size goes below 1.
				float fsize = Math.Max(squareSize * .75f, 1.0f);
				Font font = new Font("Arial", fsize, FontStyle.Bold);
				Pen outline = new Pen(Color.Black, Math.Max((squareSize / 48f) * 2f, 1f));
				Brush fill = Brushes.Yellow;
				int mboxwidth = squareSize * board.Width;
				int mboxheight = squareSize * board.Height;
				Rectangle messageBox = new Rectangle(boardXOffset, boardYOffset, mboxwidth, mboxheight);
				StringFormat messageBoxFormat = new StringFormat();
				messageBoxFormat.Alignment = StringAlignment.Center;
				messageBoxFormat.LineAlignment = StringAlignment.Center;
				System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
				// The text is built as a path so it can be filled yellow and stroked black,
				// centred over the board rectangle.
				path.AddString(winnerText, font.FontFamily, (int)FontStyle.Bold, fsize, messageBox, messageBoxFormat);
				e.Graphics.FillPath(fill, path);
				e.Graphics.DrawPath(outline, path);
				path.Dispose();
				messageBoxFormat.Dispose();
				outline.Dispose();
				font.Dispose();
			}
		}

		virtual protected bool IsSquareVisible(int column, int row)
		{
			// The base board shows every in-range square. Painting and MovePieceToBoardCoordinate
			// both consult this override point.
			if (column < 0 || column >= board.Width || row < 0 || row >= board.Height)
				return false;
			return true;
		}

		virtual protected bool CanMoveToSquare(int x, int y)
		{
			// The base accepts any square; it only controls the target outline.
			return true;
		}
		virtual protected void OnPieceMoveFinished(Piece piece)
		{
			/* 
			   A pawn that reaches the far edge from its player's side is promoted to a queen:
			   - player 0 on the last row, player 1 on the first row
			   - player 2 on the last column, player 3 on the first column
			 */
			if (piece.Type == Tempest.Messages.PieceType.Pawn)
			{
				if ((piece.Player == Player.Position0) && piece.Y == board.Height - 1)
				{
					piece.Type = Messages.PieceType.Queen;
				}
				else if ((piece.Player == Player.Position1) && piece.Y == 0)
				{
					piece.Type = Messages.PieceType.Queen;
				}
				else if ((piece.Player == Player.Position2) && piece.X == board.Width - 1)
				{
					piece.Type = Messages.PieceType.Queen;
				}
				else if ((piece.Player == Player.Position3) && piece.X == 0)
				{
					piece.Type = Messages.PieceType.Queen;
				}
				// This branch started with a pawn, so Queen here means the promotion just
				// happened, and PromotedType records it.
				if (piece.Type == Messages.PieceType.Queen)
					piece.PromotedType = Messages.PieceType.Queen;
			}
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// Application.Idle is a static event, so the handler is detached here; otherwise it
			// would keep calling into the disposed control. Detaching a handler that was never
			// added has no effect.
			if (disposing)
				Application.Idle -= new EventHandler(Application_Idle);
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BoardControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.DoubleBuffered = true;
			this.Name = "BoardControl";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
