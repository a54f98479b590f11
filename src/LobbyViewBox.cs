/*
 * Shows one details-mode row per lobby, keyed by the lobby id's string so that repeat updates
 * overwrite the same row. UpdateLobby creates or refreshes a row and stores the Lobby in its Tag.
 * RemoveLobby deletes the row by the same key, and GetSelectedLobby reads the Tag back. Both
 * constructors build the five columns that each row's text and sub-items fill in order.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace Tempest.Client {
    public class LobbyViewBox: ListView {
        #region Constructors

        public LobbyViewBox() {
            InitializeComponent();
            InitializeHeaders();
            SetStyle();
        }

        public LobbyViewBox(IContainer container) {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();

            InitializeHeaders();
            SetStyle();
        }
        #endregion
        /// <summary>
        /// Rebuilds every column of the row on each call; e.g. players named A and B with
        /// MaxPlayers 4 give Players "A, B" and Capacity "2/4".
        /// </summary>
        public void UpdateLobby(Lobby lobby) {
            StringBuilder playerSB = new StringBuilder();
            StringBuilder observerSB = new StringBuilder();
            int playerCount = 0;
            foreach (Player player in lobby.Players) {
                playerSB.Append(playerSB.Length == 0 ? player.Name : ", " + player.Name);
                playerCount++;
            }

            foreach (Player player in lobby.Observers) {
                observerSB.Append(observerSB.Length == 0 ? player.Name : ", " + player.Name);
            }

            // Find matches on item Name, which is set below to this same id string, so a new row
            // is added only the first time an id is seen.
            ListViewItem[] itemFinder = Items.Find(lobby.LobbyId.ToString(), false);
            ListViewItem listViewItem;
            if (itemFinder.Length > 0) {
                listViewItem = itemFinder[0];
            } else {
                listViewItem = new ListViewItem();
                Items.Add(listViewItem);
            }
            string[] subItems = new string[] { lobby.Rated ? "Rated" : "", playerCount.ToString() + "/" + lobby.MaxPlayers.ToString(), playerSB.ToString(), observerSB.ToString() };
            // Clearing first keeps a refreshed row from gaining a second set of columns; Text then
            // fills the Type column and the array fills Rated, Capacity, Players and Observers in
            // that order.
            listViewItem.SubItems.Clear();
            listViewItem.Tag = lobby;
            if (lobby.IsPrivate) {
                listViewItem.ForeColor = System.Drawing.Color.Gray;
            }
            // Checked after the gray case so that an invited private lobby ends up OrangeRed
            // rather than gray.
            if (lobby.IsPrivate && lobby.IsInvited) {
                listViewItem.ForeColor = System.Drawing.Color.OrangeRed;
            }
            listViewItem.Name = lobby.LobbyId.ToString();
            listViewItem.Text = Util.GetGameTypeName(lobby.GameType);
            listViewItem.SubItems.AddRange(subItems);
        }

        public void RemoveLobby(Lobby lobby) {
            ListViewItem[] itemFinder = Items.Find(lobby.LobbyId.ToString(), false);
            if (itemFinder.Length > 0) {
                Items.Remove(itemFinder[0]);
            }
        }

        /// <summary>
        /// MultiSelect is off, so at most one row can be selected; returns null when none is.
        /// </summary>
        public Lobby GetSelectedLobby() {
            if (SelectedItems.Count > 0) {
                return (Lobby)SelectedItems[0].Tag;
            }
            return null;
        }

        protected void SetStyle() {
            DoubleBuffered = true;
            FullRowSelect = true;
            View = View.Details;
            MultiSelect = false;
            AllowColumnReorder = true;
            Activation = ItemActivation.Standard;
        }

        #region Headers
        protected void InitializeHeaders() {
            gameTypeHeader = new ColumnHeader() { Text = "Type" };
            ratedHeader = new ColumnHeader() { Text = "Rated" };
            capacityHeader = new ColumnHeader() { Text = "Capacity" };
            playersHeader = new ColumnHeader() { Text = "Players" };
            observersHeader = new ColumnHeader() { Text = "Observers" };

            gameTypeHeader.Width = 103;
            ratedHeader.Width = 41;
            capacityHeader.Width = 54;
            playersHeader.Width = 284;
            observersHeader.Width = 173;

            // This order must match the order of Text and the sub-item array in UpdateLobby; a
            // user reordering columns changes only their display.
            Columns.AddRange(new ColumnHeader[] { gameTypeHeader, ratedHeader, capacityHeader, playersHeader, observersHeader });
        }
        #endregion
        protected override void OnNotifyMessage(Message m) {
            // Messages with code 0x14 are dropped here; every other message reaches the base
            // handler.
            if (m.Msg != 0x14) {
                base.OnNotifyMessage(m);
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows.Forms Class Composition Designer support
        ///
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        ///
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        private ColumnHeader gameTypeHeader;
        private ColumnHeader ratedHeader;
        private ColumnHeader capacityHeader;
        private ColumnHeader playersHeader;
        private ColumnHeader observersHeader;
        private System.ComponentModel.IContainer components;
    }
}
