/*
 * A dialog that gathers game settings: mode, team layout, the rated and private flags, and two
 * timing sliders. Picking a mode loads that mode's standard timings from
 * Util.GetStandardTimeSettings and refills the team list. Checking Rated snaps the timings back to
 * standard, and dragging a slider clears Rated. The caller reads the result properties after the
 * dialog closes; the second constructor preloads a lobby's settings and can lock every input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Tempest.Messages;

namespace Tempest.Client {
    public class NewGameForm: Form {
        #region Constructors

        public NewGameForm() {
            InitializeComponent();

            // The selected index is cast straight to GameType, so this list must stay in
            // GameType's value order; the texts match Util.GetGameTypeName.
            modeBox.Items.Add("Standard");
            modeBox.Items.Add("Fast Standard");
            modeBox.Items.Add("Fast Four Way");
            modeBox.Items.Add("Crazyhouse");
            modeBox.Items.Add("Four Way Crazyhouse");
            modeBox.Items.Add("Bughouse");
            // Raises modeBox_SelectedIndexChanged, which fills teamsBox and loads standard
            // timings, so teamsBox has items before anything selects one.
            modeBox.SelectedIndex = 0;

            CancelButton = cancelButton;
            AcceptButton = createButton;
        }

        public NewGameForm(Board board, bool enabled)
            : this() {
            // Set before the team index because a mode change refills teamsBox. The slider lines
            // come after the mode and Rated lines, so the lobby's timings replace any standard
            // ones those handlers load.
            modeBox.SelectedIndex = (int)board.Lobby.GameType;
            teamsBox.SelectedIndex = board.Lobby.TeamConfiguration;
            ratedBox.Checked = board.Lobby.Rated;
            privateBox.Checked = board.Lobby.IsPrivate;
            // TrackBar values must lie between 1 and 20, so the lobby needs 100–2000 ms per square
            // and 1000–20000 ms wait or the setter throws; e.g. 800 and 8000 give 8 and 8.
            speedSlider.Value = board.Lobby.MillisecondsPerSquare / 100;
            delaySlider.Value = board.Lobby.MillisecondsForWait / 1000;
            speedText.Text = (speedSlider.Value * 100).ToString();
            delayText.Text = (delaySlider.Value * 1000).ToString();
            if (!enabled) {
                speedSlider.Enabled = false;
                delaySlider.Enabled = false;
                ratedBox.Enabled = false;
                modeBox.Enabled = false;
                privateBox.Enabled = false;
                teamsBox.Enabled = false;
                createButton.Focus();
            }
            Text = "Game Settings";
        }
        #endregion
        /// <summary>
        /// Read from the text box, which is kept in step with the slider at its value × 100, e.g.
        /// slider 8 gives 800; 1000 is returned only if the text fails to parse.
        /// </summary>
        public int MoveSpeed {
            get {
                int i;
                if (int.TryParse(speedText.Text, out i)) {
                    return i;
                }
                return 1000;
            }
        }

        public int MoveDelay {
            get {
                int i;
                if (int.TryParse(delayText.Text, out i)) {
                    return i;
                }
                return 10000;
            }
        }

        public bool Rated { get { return ratedBox.Checked; } }

        public bool Private { get { return privateBox.Checked; } }

        public GameType GameType { get { return (GameType)modeBox.SelectedIndex; } }

        public int TeamConfiguration { get { return teamsBox.SelectedIndex; } }

        private void cancelButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void createButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void speedSlider_Scroll(object sender, EventArgs e) {
            speedText.Text = (speedSlider.Value * 100).ToString();
            // Scroll is raised by user interaction, not by setting Value in code, so a mode change
            // or the Rated handler leaves Rated checked while a manual change clears it.
            ratedBox.Checked = false;
        }

        private void delaySlider_Scroll(object sender, EventArgs e) {
            delayText.Text = (delaySlider.Value * 1000).ToString();
            ratedBox.Checked = false;
        }

        private void ratedBox_CheckedChanged(object sender, EventArgs e) {
            // Unchecking leaves the current timings as they are.
            if (ratedBox.Checked) {
                int millisecondsPerSquare;
                int millisecondsForWait;
                Util.GetStandardTimeSettings((GameType)modeBox.SelectedIndex, out millisecondsPerSquare, out millisecondsForWait);
                speedSlider.Value = millisecondsPerSquare / 100;
                delaySlider.Value = millisecondsForWait / 1000;
                speedText.Text = (speedSlider.Value * 100).ToString();
                delayText.Text = (delaySlider.Value * 1000).ToString();
            }
        }

        #region InitializeComponent
        ///
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        ///
        private void InitializeComponent() {
            groupBox1 = new System.Windows.Forms.GroupBox();
            privateBox = new System.Windows.Forms.CheckBox();
            teamsBox = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            ratedBox = new System.Windows.Forms.CheckBox();
            label4 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            delayText = new System.Windows.Forms.TextBox();
            delaySlider = new System.Windows.Forms.TrackBar();
            speedText = new System.Windows.Forms.TextBox();
            speedSlider = new System.Windows.Forms.TrackBar();
            label2 = new System.Windows.Forms.Label();
            modeBox = new System.Windows.Forms.ComboBox();
            createButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(delaySlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(speedSlider)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(privateBox);
            groupBox1.Controls.Add(teamsBox);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(ratedBox);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(delayText);
            groupBox1.Controls.Add(delaySlider);
            groupBox1.Controls.Add(speedText);
            groupBox1.Controls.Add(speedSlider);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(modeBox);
            groupBox1.Location = new System.Drawing.Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(289, 179);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Settings";
            // 
            // privateBox
            // 
            privateBox.AutoSize = true;
            privateBox.Location = new System.Drawing.Point(9, 154);
            privateBox.Name = "privateBox";
            privateBox.Size = new System.Drawing.Size(59, 17);
            privateBox.TabIndex = 13;
            privateBox.Text = "Private";
            privateBox.UseVisualStyleBackColor = true;
            // 
            // teamsBox
            // 
            teamsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            teamsBox.FormattingEnabled = true;
            teamsBox.Location = new System.Drawing.Point(51, 51);
            teamsBox.Name = "teamsBox";
            teamsBox.Size = new System.Drawing.Size(223, 21);
            teamsBox.TabIndex = 12;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(6, 54);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(39, 13);
            label1.TabIndex = 11;
            label1.Text = "Teams";
            // 
            // ratedBox
            // 
            ratedBox.AutoSize = true;
            ratedBox.Checked = true;
            ratedBox.CheckState = System.Windows.Forms.CheckState.Checked;
            ratedBox.Location = new System.Drawing.Point(9, 131);
            ratedBox.Name = "ratedBox";
            ratedBox.Size = new System.Drawing.Size(55, 17);
            ratedBox.TabIndex = 10;
            ratedBox.Text = "Rated";
            ratedBox.UseVisualStyleBackColor = true;
            ratedBox.CheckedChanged += new System.EventHandler(ratedBox_CheckedChanged);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(6, 107);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(64, 13);
            label4.TabIndex = 9;
            label4.Text = "Move Delay";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(6, 81);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(68, 13);
            label3.TabIndex = 8;
            label3.Text = "Move Speed";
            // 
            // delayText
            // 
            delayText.Location = new System.Drawing.Point(234, 104);
            delayText.Name = "delayText";
            delayText.ReadOnly = true;
            delayText.Size = new System.Drawing.Size(40, 20);
            delayText.TabIndex = 7;
            delayText.TabStop = false;
            delayText.Text = "10000";
            // 
            // delaySlider
            // 
            delaySlider.Location = new System.Drawing.Point(79, 103);
            delaySlider.Maximum = 20;
            delaySlider.Minimum = 1;
            delaySlider.Name = "delaySlider";
            delaySlider.RightToLeft = System.Windows.Forms.RightToLeft.No;
            delaySlider.Size = new System.Drawing.Size(149, 45);
            delaySlider.TabIndex = 6;
            delaySlider.TickStyle = System.Windows.Forms.TickStyle.None;
            delaySlider.Value = 10;
            delaySlider.Scroll += new System.EventHandler(delaySlider_Scroll);
            // 
            // speedText
            // 
            speedText.Location = new System.Drawing.Point(234, 78);
            speedText.Name = "speedText";
            speedText.ReadOnly = true;
            speedText.Size = new System.Drawing.Size(40, 20);
            speedText.TabIndex = 5;
            speedText.TabStop = false;
            speedText.Text = "1000";
            // 
            // speedSlider
            // 
            speedSlider.Location = new System.Drawing.Point(79, 77);
            speedSlider.Maximum = 20;
            speedSlider.Minimum = 1;
            speedSlider.Name = "speedSlider";
            speedSlider.RightToLeft = System.Windows.Forms.RightToLeft.No;
            speedSlider.Size = new System.Drawing.Size(149, 45);
            speedSlider.TabIndex = 4;
            speedSlider.TickStyle = System.Windows.Forms.TickStyle.None;
            speedSlider.Value = 10;
            speedSlider.Scroll += new System.EventHandler(speedSlider_Scroll);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(6, 28);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(34, 13);
            label2.TabIndex = 3;
            label2.Text = "Mode";
            // 
            // modeBox
            // 
            modeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            modeBox.FormattingEnabled = true;
            modeBox.Location = new System.Drawing.Point(51, 24);
            modeBox.Name = "modeBox";
            modeBox.Size = new System.Drawing.Size(223, 21);
            modeBox.TabIndex = 2;
            modeBox.SelectedIndexChanged += new System.EventHandler(modeBox_SelectedIndexChanged);
            // 
            // createButton
            // 
            createButton.Location = new System.Drawing.Point(12, 197);
            createButton.Name = "createButton";
            createButton.Size = new System.Drawing.Size(289, 23);
            createButton.TabIndex = 1;
            createButton.Text = "OK";
            createButton.UseVisualStyleBackColor = true;
            createButton.Click += new System.EventHandler(createButton_Click);
            // 
            // cancelButton
            // 
            cancelButton.Location = new System.Drawing.Point(12, 226);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(289, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new System.EventHandler(cancelButton_Click);
            // 
            // NewGameForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(313, 261);
            this.Controls.Add(cancelButton);
            this.Controls.Add(createButton);
            this.Controls.Add(groupBox1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            this.Name = "NewGameForm";
            this.Text = "New Table";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(delaySlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(speedSlider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private void modeBox_SelectedIndexChanged(object sender, EventArgs e) {
            int millisecondsPerSquare;
            int millisecondsForWait;
            Util.GetStandardTimeSettings((GameType)modeBox.SelectedIndex, out millisecondsPerSquare, out millisecondsForWait);
            speedSlider.Value = millisecondsPerSquare / 100;
            delaySlider.Value = millisecondsForWait / 1000;

            speedText.Text = (speedSlider.Value * 100).ToString();
            delayText.Text = (delaySlider.Value * 1000).ToString();

            teamsBox.Items.Clear();
            foreach (string teamConfiguration in GetTeamConfigurations((GameType)modeBox.SelectedIndex)) {
                teamsBox.Items.Add(teamConfiguration);
            }
            teamsBox.SelectedIndex = 0;
            // A single option, as for Standard, leaves nothing to choose, so the box is disabled;
            // index 0 is selected either way.
            if (teamsBox.Items.Count == 1) {
                teamsBox.Enabled = false;
            } else {
                teamsBox.Enabled = true;
            }
        }

        /// <summary>
        /// Returns the team layouts whose index becomes TeamConfiguration; GameType.StandardFourWay
        /// has no case and falls through to the single two-player layout.
        /// </summary>
        private IEnumerable<string> GetTeamConfigurations(GameType type) {
            switch (type) {
                case GameType.Standard:
                case GameType.Crazyhouse:
                return new List<string>(new[] {
                    "White vs Black",
                });
                case GameType.FourPlayerStandard:
                case GameType.FourPlayerCrazyhouse:
                return new List<string>(new[] {
                    "Free For All",
                    "White/Green vs Black/Red",
                    "White/Red vs Black/Green"
                });
                case GameType.Bughouse:
                return new List<string>(new[] {
                    "Top vs Bottom"
                });
            }
            return new List<String>(new[] {
                "White vs Black",
                });
        }

        private GroupBox groupBox1;
        private TextBox delayText;
        private TrackBar delaySlider;
        private TextBox speedText;
        private TrackBar speedSlider;
        private CheckBox privateBox;
        private Label label2;
        private ComboBox modeBox;
        private Label label4;
        private Label label3;
        private Button createButton;
        private Button cancelButton;
        private CheckBox ratedBox;
        private ComboBox teamsBox;
        private Label label1;
        private IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
