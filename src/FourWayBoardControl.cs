/*
 * Lays out a board control for four players. It hides the 2x2 corner squares of the board, places
 * four Sit buttons in those corners, and puts a column of game buttons to the right of the board.
 * The lobby's team configuration decides both team numbering and button layout: with configuration
 * 0 each seat gets a button filling its own corner, while configurations 1 and 2 pair the seats
 * and stack each pair's buttons in one shared corner. ArrangeUI runs the player-button layout and
 * then the control-button layout, and both read squareSize and the board offsets from the base
 * control.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Tempest.Messages;

namespace Tempest.Client
{
	public class FourWayBoardControl : BoardControl
	{
		public override int NumTeams
		{
			get
			{
				// Configurations 1 and 2 split the players into two sides; any other value makes
				// every seat its own team.
				return (board.Lobby.TeamConfiguration == 1 ||
					    board.Lobby.TeamConfiguration == 2) ? 2 : 4;
			}
		}

		public FourWayBoardControl(Board board, Player me)
			: base(board, me)
		{
			// 120 is the 24-pixel gap plus the 96-pixel button width used by
			// ArrangeControlButtons, which leaves room for the control column.
			rightPadding = 120;
		}

		public override int GetTeam(int position, int teamConfiguration)
		{
			// If it isn't specified which players are on which team, the number
			// of teams can still be four, but none of the alliances will be met.
			if (teamConfiguration == 1)
			{
				// 0 2 v. 1 3
				if (position == Player.Position0 || position == Player.Position2) return 0;
				if (position == Player.Position1 || position == Player.Position3) return 1;
				// A position outside 0 to 3 goes to a third team, so it matches neither side.
				return 2;	// Independant
			}
			else if (teamConfiguration == 2)
			{
				// 0 3 v. 1 2
				if (position == Player.Position0 || position == Player.Position3) return 0;
				if (position == Player.Position1 || position == Player.Position2) return 1;
				return 2;	// Independant
			}
			// For configuration 0 or any unknown configuration, the seat number is the team, so
			// position 3 gives team 3.
			return position;	// No team
		}
		
		protected override void InitializeControls()
		{
			base.InitializeControls();
			// Index i is the button for seat i, and the buttons have no location until
			// ArrangePlayerButtons runs.
			playerButtons = new Button[4];
			for (int i = 0; i < playerButtons.Length; i++)
			{
				playerButtons[i] = new Button();
				playerButtons[i].Text = "Sit";
			}
			this.Controls.AddRange(playerButtons);
		}

		protected override void ArrangeUI()
		{
			ArrangePlayerButtons();
			// The column starts 24 pixels right of the board's right edge.
			ArrangeControlButtons(24 + boardXOffset + squareSize * board.Width);
		}

		protected override bool IsSquareVisible(int column, int row)
		{
			if (column < 0 || column >= board.Width ||
				row < 0 || row >= board.Height)
			{
				return false;
			}
			// Each test removes one 2x2 corner, and the bound of 10 lines these cut-outs up with a
			// 12-square board: (11,0) and (0,11) are hidden, while (2,0) is shown.
			if (column < 2 && row < 2) return false;
			if (column >= 10 && row < 2) return false;
			if (column < 2 && row >= 10) return false;
			if (column >= 10 && row >= 10) return false;
			return true;
		}

		protected void ArrangePlayerButtons()
		{
			// Size
			playerButtons[0].Size = new System.Drawing.Size(2 * squareSize,
				(board.Lobby.TeamConfiguration == 0) ? 2 *
				squareSize : squareSize);
			// With configuration 0 each button fills its 2x2 corner; otherwise it is one square
			// high, so two buttons can share a corner.
			playerButtons[1].Size = new System.Drawing.Size(2 * squareSize,
				(board.Lobby.TeamConfiguration == 0) ? 2 *
				squareSize : squareSize);
			playerButtons[2].Size = new System.Drawing.Size(2 * squareSize,
				(board.Lobby.TeamConfiguration == 0) ? 2 *
				squareSize : squareSize);
			playerButtons[3].Size = new System.Drawing.Size(2 * squareSize,
				(board.Lobby.TeamConfiguration == 0) ? 2 *
				squareSize : squareSize);

			Point TR = new Point();
			Point BL = new Point();
			Point BR = new Point();
			Point TL = new Point();
			// Each perspective picks its own corner squares, which TransformSquare maps before
			// they become screen points. A perspective of Position0 or below, such as -1, uses the
			// first set, and a value above Position3 leaves all four points at the origin.
			if (perspective <= Player.Position0)
			{
				TR = GetSquareScreenPosition(TransformSquare(10, 1, perspective));
				BL = GetSquareScreenPosition(TransformSquare(0, 11, perspective));
				TL = GetSquareScreenPosition(TransformSquare(0, 1, perspective));
				BR = GetSquareScreenPosition(TransformSquare(10, 11, perspective));
			}
			else if (perspective == Player.Position1)
			{
				TR = GetSquareScreenPosition(TransformSquare(11, 0, perspective));
				BL = GetSquareScreenPosition(TransformSquare(1, 10, perspective));
				TL = GetSquareScreenPosition(TransformSquare(1, 0, perspective));
				BR = GetSquareScreenPosition(TransformSquare(11, 10, perspective));
			}
			else if (perspective == Player.Position2)
			{
				TR = GetSquareScreenPosition(TransformSquare(11, 1, perspective));
				BL = GetSquareScreenPosition(TransformSquare(1, 11, perspective));
				TL = GetSquareScreenPosition(TransformSquare(1, 1, perspective));
				BR = GetSquareScreenPosition(TransformSquare(11, 11, perspective));
			}
			else if (perspective == Player.Position3)
			{
				TR = GetSquareScreenPosition(TransformSquare(10, 0, perspective));
				BL = GetSquareScreenPosition(TransformSquare(0, 10, perspective));
				TL = GetSquareScreenPosition(TransformSquare(0, 0, perspective));
				BR = GetSquareScreenPosition(TransformSquare(10, 10, perspective));
			}

			if (board.Lobby.TeamConfiguration == 1)
			{
				// Configuration 1 stacks seats 0 and 2 in the top-left corner and seats 1 and 3 in
				// the bottom-right corner, one square apart; the swaps reorder a pair for
				// perspectives 0 and 1.
				BL = new Point(TL.X, TL.Y + squareSize);
				TR = new Point(BR.X, BR.Y + squareSize);
				if (perspective == Player.Position0)
				{
					Util.Swap(ref BL, ref TL);
				}
				else if (perspective == Player.Position1)
				{
					Util.Swap(ref TR, ref BR);
				}
			}
			else if (board.Lobby.TeamConfiguration == 2)
			{
				// Configuration 2 moves seats 0 and 3 to the top-right corner and seats 1 and 2 to
				// the bottom-left corner, again one square apart.
				TL = TR;
				BR = BL;
				TR = new Point(TL.X, TL.Y + squareSize);
				BL = new Point(BR.X, BR.Y + squareSize);
				if (perspective == Player.Position0)
				{
					Util.Swap(ref TR, ref TL);
				}
				else if (perspective == Player.Position1)
				{
					Util.Swap(ref BL, ref BR);
				}
			}

			// Place buttons for each corner
			playerButtons[3].Location = TR;
			playerButtons[2].Location = BL;
			playerButtons[1].Location = BR;
			playerButtons[0].Location = TL;
		}
		
		protected void ArrangeControlButtons(int buttonX)
		{
			// Size the controls
			startGameButton.Size = new System.Drawing.Size(96, 24);
			offerDrawButton.Size = new System.Drawing.Size(96, 24);
			resignButton.Size = new System.Drawing.Size(96, 24);
			standUpButton.Size = new System.Drawing.Size(96, 24);
			leaveTableButton.Size = new System.Drawing.Size(96, 24);
			settingsButton.Size = new System.Drawing.Size(96, 24);
			int boardHeight = board.Height * squareSize;
			// The six buttons and their gaps span 172 pixels, so subtracting 86 centres the column
			// on the board. For example, a 480-pixel-high board at offset 0 puts the top at 154
			// and the bottom at 326.
			int buttonsTop = boardYOffset + boardHeight / 2 - 86;
			// Finally, arrange them on the UI
			startGameButton.Location = new Point(buttonX, buttonsTop);
			// Gaps alternate between 8 and 2 pixels, so offer draw sits close to resign and stand
			// up sits close to leave table.
			offerDrawButton.Location = new Point(buttonX, buttonsTop + 
				24 + 8);
			resignButton.Location = new Point(buttonX, buttonsTop + 
				24 + 8 + 24 + 2);
			standUpButton.Location = new Point(buttonX, buttonsTop + 
				24 + 8 + 24 + 2 + 
				24 + 8);
			leaveTableButton.Location = new Point(buttonX, buttonsTop + 
				24 + 8 + 24 + 2 + 
				24 + 8 + 24 + 2);
			settingsButton.Location = new Point(buttonX, buttonsTop + 
				24 + 8 + 24 + 2 + 
				24 + 8 + 24 + 2 +
				24 + 8);
		}
	}
}
