/*
 * Adds two seat buttons beside the board and stacks the game-action buttons in the gap between
 * them. ArrangeUI sizes and places the seat buttons that InitializeControls creates, so
 * InitializeControls must run first.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Tempest.Client {
    /// <summary>
    /// Interface for playing a standard chess game.
    /// </summary>
    internal class StandardBoardControl : BoardControl {
        public StandardBoardControl(Board board, Player me) : base(board, me) {
            // This evaluates to 24 extra pixels on the right, along with room for two extra
            // squares.
            rightPadding = 152 - 128;
            extraRightSquares = 2;
        }

        protected override void InitializeControls() {
            base.InitializeControls();
            playerButtons = new Button[2];
            playerButtons[0] = new Button();
            playerButtons[0].Text = "Sit";
            playerButtons[1] = new Button();
            playerButtons[1].Text = "Sit";

            Controls.AddRange(playerButtons);
        }

        protected override void ArrangeUI() {
            // position the smaller UI parts
            playerButtons[0].Size = new Size(squareSize * 2, squareSize * 2);
            playerButtons[1].Size = new Size(squareSize * 2, squareSize * 2);
            startGameButton.Size = new Size(squareSize * 2, 24);
            offerDrawButton.Size = new Size(squareSize * 2, 24);
            resignButton.Size = new Size(squareSize * 2, 24);
            standUpButton.Size = new Size(squareSize * 2, 24);
            leaveTableButton.Size = new Size(squareSize * 2, 24);
            settingsButton.Size = new Size(squareSize * 2, 24);

            // The button column starts 24 pixels to the right of the board's right edge.
            int buttonBaseX = 24 + boardXOffset + squareSize * board.Width;
            // rotated side
            playerButtons[0].Location = new Point(buttonBaseX, perspective <= Player.Position0 ? boardYOffset + squareSize * (board.Height - 2) : boardYOffset);
            // my side
            playerButtons[1].Location = new Point(buttonBaseX, perspective <= Player.Position0 ? boardYOffset : boardYOffset + squareSize * (board.Height - 2));

            // This is the gap between the two seat buttons. The action stack is six 24-pixel
            // buttons with gaps of 8, 2, 8, 2 and 8, which makes 172 pixels, so subtracting 86
            // from the gap's midpoint centres it. For example, with squareSize 64, boardYOffset 0,
            // board height 8 and perspective at or below Position0, seat 1 ends at 128, seat 0
            // starts at 384, the gap is 256, and the stack top is 128 + 128 - 86 = 170.
            int availableHeight = playerButtons[0].Location.Y - (playerButtons[1].Location.Y + playerButtons[1].Size.Height);
            int topUIYOffset = playerButtons[1].Location.Y + playerButtons[1].Size.Height + (availableHeight / 2 - 86);
            startGameButton.Location = new Point(buttonBaseX, topUIYOffset);
            offerDrawButton.Location = new Point(buttonBaseX, topUIYOffset + 24 + 8);
            resignButton.Location = new Point(buttonBaseX, topUIYOffset + 24 + 8 + 24 + 2);
            standUpButton.Location = new Point(buttonBaseX, topUIYOffset + 24 + 8 + 24 + 2 + 24 + 8);
            leaveTableButton.Location = new Point(buttonBaseX, topUIYOffset + 24 + 8 + 24 + 2 + 24 + 8 + 24 + 2);
            settingsButton.Location = new Point(buttonBaseX, topUIYOffset + 24 + 8 + 24 + 2 + 24 + 8 + 24 + 2 + 24 + 8);
        }
    }
}
