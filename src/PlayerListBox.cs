#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using Tempest.Messages;

#endregion

namespace Tempest.Client
{
	/// <summary>
	/// A ListBox that is pre-configured to display a list of players.
	/// </summary>
	public class PlayerListBox : ListBox
	{
		#region Declarations

		private IContainer components;

		/// <summary>
		/// The font used to draw items in the list.
		/// </summary>
		private Font itemFont;

		/// <summary>
		/// The brush used to paint text on the displayed items.
		/// </summary>
		private Brush itemBrush;

		/// <summary>
		/// The tool tip used to display information about the player whose
		/// name is underneath the cursor.
		/// </summary>
		private ToolTip toolTip;

		/// <summary>
		/// The game type whose record and rating will be shown in the list.
		/// </summary>
		private GameType gameTypeDisplay;

		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem privateMessageItem;
		private ToolStripMenuItem ignoreItem;
		private ToolStripMenuItem unignoreItem;
		private ToolStripMenuItem kickItem;
		private ToolStripMenuItem inviteItem;
		private ToolStripMenuItem sortItem;
		private ToolStripMenuItem sortByNameItem;
		private ToolStripMenuItem sortByRatingItem;
		private ToolStripLabel playerLabel;

		#endregion

		#region Cleaning Up
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose( );
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent( )
		{
			this.components = new System.ComponentModel.Container( );
		}
		#endregion

		/// <summary>
		/// The game type whose record and rating will be shown in the list.
		/// </summary>
		public GameType GameTypeDisplay
		{
			get { return gameTypeDisplay; }
			set
			{
				gameTypeDisplay = value;

				// Changing the game type changes every rating, so a rating sort is redone; a name
				// sort does not depend on it and is left alone.
				if( sortByRatingItem.Checked )
					ForceSort( );
			}
		}

		public event PlayerEventDelegate PrivateMessage;
		public event PlayerEventDelegate FollowPlayer;
		public event PlayerEventDelegate PlayerIgnored;
		public event PlayerEventDelegate PlayerUnignored;
		public event PlayerEventDelegate PlayerInvited;
		public event PlayerEventDelegate PlayerKicked;

		/// <summary>
		/// Gets or sets the control's player object.
		/// </summary>
		public Player Me
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the client's current lobby object.
		/// </summary>
		public Lobby CurrentLobby
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <c>PlayerListBox</c> class.
		/// </summary>
		public PlayerListBox( )
		{
			InitializeComponent( );

			// The control paints every row itself in OnPaint, so user painting and double
			// buffering are turned on together to avoid flicker.
			SetStyle( ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer,
				true
			);

			// Rows are 20 pixels high, which the 11 pixel rating square and the text offset of 2
			// are laid out to fit.
			ItemHeight = 20;
			// Items are drawn by OnDrawItem, also where the base list box paints them itself.
			DrawMode = DrawMode.OwnerDrawFixed;

			itemFont = new Font( new FontFamily( "Microsoft Sans Serif" ),
				10.0f, FontStyle.Regular
			);

			itemBrush = new SolidBrush( Color.Black );

			toolTip = new ToolTip( components );
			// The tooltip Tag holds the PlayerId being shown, and -1 means none; OnMouseMove casts
			// it to int, so it must always hold an int.
			toolTip.Tag = -1;
			toolTip.UseFading = true;
			toolTip.UseAnimation = true;
			toolTip.IsBalloon = false;

			contextMenu = new ContextMenuStrip( components );
			contextMenu.ShowCheckMargin = false;
			contextMenu.ShowImageMargin = false;

			playerLabel = new ToolStripLabel( "Player" );
			playerLabel.Font = new Font( playerLabel.Font, FontStyle.Bold );

			privateMessageItem = new ToolStripMenuItem( "Private message" );
			privateMessageItem.Click += new EventHandler( privateMessageItem_Click );

			ignoreItem = new ToolStripMenuItem( "Ignore" );
			ignoreItem.Click += new EventHandler( ignoreItem_Click );

			unignoreItem = new ToolStripMenuItem( "Unignore" );
			unignoreItem.Click += new EventHandler( unignoreItem_Click );

			inviteItem = new ToolStripMenuItem( "Invite" );
			inviteItem.Click += new EventHandler( inviteItem_Click );

			kickItem = new ToolStripMenuItem( "Kick" );
			kickItem.Click += new EventHandler( kickItem_Click );

			sortItem = new ToolStripMenuItem( "Sort player list" );
			sortByNameItem = new ToolStripMenuItem( "Name" );
			sortByRatingItem = new ToolStripMenuItem( "Rating" );

			sortItem.DropDownItemClicked += new ToolStripItemClickedEventHandler( sortItem_DropDownItemClicked );
			// Name sorting is the default, and exactly one of the two sort items is kept checked
			// at any time.
			sortByNameItem.Checked = true;
			sortItem.DropDownItems.Add( sortByNameItem );
			sortItem.DropDownItems.Add( sortByRatingItem );

			ContextMenuStrip = contextMenu;

			// Sorting reads the sort items, so it is switched on once they exist.
			Sorted = true;
		}

		/// <summary>
		/// Forces the list to sort its items.
		/// </summary>
		public void ForceSort( )
		{
			// Set Sorted to false and then back to true to reset the sorted ListBox's comparer.
			//This is not exactly the best solution, but it works.
			Sorted = false;
			// Sorted must go from false to true for the ListBox to run Sort again; setting it to
			// true while it is already true does nothing.
			Sorted = true;
		}

		private void sortItem_DropDownItemClicked( object sender, ToolStripItemClickedEventArgs e )
		{
			if( e.ClickedItem == sortByNameItem )
			{
				sortByNameItem.Checked = true;
				sortByRatingItem.Checked = false;
			}
			else
			{
				sortByNameItem.Checked = false;
				sortByRatingItem.Checked = true;
			}

			// The checked item decides which comparer Sort uses, so the marks are updated before
			// sorting.
			ForceSort( );
		}

		private void privateMessageItem_Click( object sender, EventArgs e )
		{
			// Tag is set only when the menu was opened over a player, so an empty Tag means there
			// is no target and no event is raised.
			if( PrivateMessage != null && contextMenu.Tag != null )
			{
				PrivateMessage( (Player)contextMenu.Tag );
			}
		}

		private void ignoreItem_Click( object sender, EventArgs e )
		{
			if( PlayerIgnored != null && contextMenu.Tag != null )
			{
				PlayerIgnored( (Player)contextMenu.Tag );
			}
		}

		private void unignoreItem_Click( object sender, EventArgs e )
		{
			if( PlayerUnignored != null && contextMenu.Tag != null )
			{
				PlayerUnignored( (Player)contextMenu.Tag );
			}
		}

		private void inviteItem_Click( object sender, EventArgs e )
		{
			if( PlayerInvited != null && contextMenu.Tag != null )
				PlayerInvited( contextMenu.Tag as Player );
		}

		private void kickItem_Click( object sender, EventArgs e )
		{
			if( PlayerKicked != null && contextMenu.Tag != null )
				PlayerKicked( contextMenu.Tag as Player );
		}

		/// <summary>
		/// Sorts the items in the list. Overrides <c>ListBox.Sort</c>
		/// </summary>
		protected override void Sort( )
		{
			// Sorted is cleared first so that the inserts below are not placed by the base
			// ListBox's own ordering but stay in the comparer's order.
			Sorted = false;

			var players = new List<Player>( Items.Count );

			foreach( Player player in Items )
			{
				players.Add( player );
			}

			// Both comparers are built with the current lobby, and the rating comparer also takes
			// the displayed game type, so changing either one calls for a new sort.
			IComparer<Player> comparer = null;

			if( sortByNameItem.Checked )
			{
				comparer = new PlayerNameComparer( CurrentLobby );
			}
			else
			{
				comparer = new PlayerRatingComparer( CurrentLobby, GameTypeDisplay );
			}

			players.Sort( comparer );

			// Update the items in the ListBox.
			Items.Clear( );

			// Inserting at index 0 while walking backwards leaves the list in the same order as
			// players.
			for( int index = players.Count - 1; index >= 0; index-- )
			{
				Items.Insert( 0, players[index] );
			}
		}

		/// <summary>
		/// Raises the Paint event. Overrides <c>Control.OnPaint</c>.
		/// </summary>
		/// <param name="e">A PaintEventArgs that contains the event data.</param>
		protected override void OnPaint( PaintEventArgs e )
		{
			// The whole clip area is filled with the back colour first, so space below the last
			// row is blank rather than left over from before.
			var coveredRegion = new Region( e.ClipRectangle );
			using( Brush backBrush = new SolidBrush( BackColor ) )
				e.Graphics.FillRegion( backBrush, coveredRegion );

			if( Items.Count > 0 )
			{
				for( int ix = 0; ix < Items.Count; ix++ )
				{
					Rectangle itemRect = GetItemRectangle( ix );

					// Only rows inside the clip rectangle are drawn; rows outside it are skipped.
					if( e.ClipRectangle.IntersectsWith( itemRect ) )
					{
						DrawItemState state = SelectedIndex == ix ?
							DrawItemState.Selected : DrawItemState.Default;

						OnDrawItem( new DrawItemEventArgs( e.Graphics, Font,
							itemRect, ix,
							state, ForeColor, BackColor )
						);
					}

					coveredRegion.Complement( itemRect );
				}
			}
			coveredRegion.Dispose( );

			base.OnPaint( e );
		}

		/// <summary>
		/// Draws an item in the list. Overrides <c>ListBox.OnDrawItem</c>
		/// </summary>
		/// <param name="e">A DrawItemEventArgs object containing the formatting data.</param>
		protected override void OnDrawItem( DrawItemEventArgs e )
		{
			// An empty list or a negative index reaches here when there is nothing to draw, so it
			// returns early instead of reading Items.
			if( Items.Count <= 0 || e.Index < 0 )
			{
				return;
			}

			Player player = Items[e.Index] as Player;

			// Draw the background
			e.DrawBackground( );

			// Draw the selection box around each player when selected and focused.
			if( ( e.State & DrawItemState.Selected ) == DrawItemState.Selected && Focused )
				e.Graphics.FillRectangle( Brushes.CornflowerBlue, e.Bounds );
			else
				e.Graphics.FillRectangle( Brushes.White, e.Bounds );
			
			// Draw the text.
			FontStyle style = GetPlayerStyle( player );
			using( var font = new Font( itemFont, style ) )
			using( Brush nameBrush = GetPlayerBrush( player ) )
				e.Graphics.DrawString( player.Name,
					font, nameBrush,
					new Point( e.Bounds.X + 20, e.Bounds.Y + 2 )
				);

			// Draw the little ratings square.
			int ratingSquareOffset = ( e.Bounds.Height - 10 ) / 2 - 1;
			using( Brush ratingBrush = GetPlayerRatingBrush( player ) )
				e.Graphics.FillRectangle( ratingBrush,
					e.Bounds.X + 4, e.Bounds.Y + ratingSquareOffset,
					11, 11
				);
			e.Graphics.DrawRectangle( Pens.Black,
				e.Bounds.X + 4, e.Bounds.Y + ratingSquareOffset,
				11, 11
			);

			// Call the default overridden OnDrawItem method.
			base.OnDrawItem( e );
		}

		/// <summary>
		/// Event handler for the MouseMove event on the player list box.
		/// </summary>
		/// <param name="e">The mouse event data.</param>
		protected override void OnMouseMove( MouseEventArgs e )
		{
			// Pass the event to the base method.
			base.OnMouseMove( e );

			// Calculate the index of the item the mouse is hovering over.
			int ix = IndexFromPoint( e.Location );

			// Make sure we got an index that corresponds to an element in the list.
			if( ix >= 0 && ix < Items.Count )
			{
				// Retrieve the player that is being hovered over.
				var player = (Player)Items[ix];

				// Prevent the popup from flickering.
				if( (int)toolTip.Tag != player.PlayerId )
				{
					// Compile info to show
					Record record = player.GetRecord( GameTypeDisplay );
					string title = player.Name;
					// A rating of 0 is treated as unrated. Fewer than 20 games marks the rating as
					// provisional, using the same limit as the green square.
					string text = record.Rating != 0
						? String.Format( "Rating: {0}{4}\nWins: {1}\nLosses: {2}\nDraws: {3}",
							String.Format( "{0:0}", record.Rating ),
							record.Wins,
							record.Losses,
							record.Draws,
							record.TotalGames < 20 ? "\n(Provisional)" : ""
						)
						: "No Rating";

					// Clear and reset the tool tip and set the new popup text.
					toolTip.Tag = player.PlayerId;
					toolTip.ToolTipTitle = title;
					toolTip.SetToolTip( this, text );
				}
			}
			else
			{
				// Clear out the tool tip.
				toolTip.ToolTipTitle = "";
				toolTip.SetToolTip( this, "" );
				// Resetting Tag to -1 makes sure the next hover over any player rebuilds the
				// tooltip.
				toolTip.Tag = -1;
			}
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			if( e.Button == MouseButtons.Right )
			{
				// The menu is rebuilt on every right click, so its items always match the player
				// under the cursor; over empty space only the sort entry is shown.
				contextMenu.Items.Clear( );

				int itemIx = IndexFromPoint( e.Location );

				if( itemIx >= 0 && itemIx < Items.Count )
				{
					var player = (Player)Items[itemIx];
					// Selecting the row under the cursor lets the highlight show which player the
					// menu acts on.
					SelectedIndex = itemIx;
					contextMenu.Tag = player;
					playerLabel.Text = player.Name;

					contextMenu.Items.Add( playerLabel );
					contextMenu.Items.Add( new ToolStripSeparator( ) );
					contextMenu.Items.Add( privateMessageItem );

					// Kick and invite are offered only when Me is host or admin and the target is
					// not Me. A player at my table who is not an admin can be kicked; anyone else
					// is invited. Me must be set whenever CurrentLobby is.
					if( CurrentLobby != null )
						if( ( Me.IsHost || Me.IsAdmin ) && player != Me )
							if( player.Lobby == CurrentLobby && !player.IsAdmin )
								contextMenu.Items.Add( kickItem );
							else
								contextMenu.Items.Add( inviteItem );

					if( player.IsIgnored )
						contextMenu.Items.Add( unignoreItem );
					else
						contextMenu.Items.Add( ignoreItem );

					Focus( );
				}

				contextMenu.Items.Add( sortItem );
			}

			base.OnMouseDown( e );
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			int ix = IndexFromPoint(e.Location);

			if (ix >= 0 && ix < Items.Count)
			{
				var player = (Player)Items[ix];
				
				if ( FollowPlayer != null )
					FollowPlayer ( player );
			}
		}

		#region Private Helper Methods
		/// <summary>
		/// Determines what color to paint player's name based on whether
		/// they are in the current lobby.
		/// </summary>
		/// <param name="player">The player to check.</param>
		private Brush GetPlayerBrush( Player player )
		{
			// A null lobby never counts as a match, so a player with no lobby is not coloured as
			// being at the table even when CurrentLobby is null.
			if( player.Lobby != null && player.Lobby == CurrentLobby )
				return new SolidBrush( Color.DarkOrange );
			else
				return new SolidBrush( Color.Black );
		}

		/// <summary>
		/// Gets a brush object that reprsents a player's rating.
		/// </summary>
		/// <param name="player">The player whose rating to examine.</param>
		/// <returns>The brush to use.</returns>
		private Brush GetPlayerRatingBrush( Player player )
		{
			var record = player.GetRecord( GameTypeDisplay );

			// Players with fewer than 20 games get a light green square whatever their rating.
			return record.TotalGames < 20
				? new SolidBrush( Color.LightGreen )
				: GetPlayerRatingBrush( record.Rating );
		}
		
		/// <summary>
		/// Gets the font style value used to draw a player.
		/// </summary>
		/// <param name="player">The player to style.</param>
		/// <returns>The appropriate font syle</returns>
		private FontStyle GetPlayerStyle( Player player )
		{
			FontStyle style = FontStyle.Regular;

			// Admin bold takes priority over ignored strikeout, so an ignored admin is shown bold
			// only.
			if ( player.IsAdmin )
				style |= FontStyle.Bold;
			else if ( player.IsIgnored )
				style |= FontStyle.Strikeout;

			if ( player.IsHost && player.Lobby == CurrentLobby && CurrentLobby != null )
				style |= FontStyle.Italic;

			return style;
		}
		#endregion

		/// <summary>
		/// Rating bands are 200 wide: below 1200 white, then yellow, orange, red, brown up to 2000,
		/// and black from 2000. For example 1550 gives orange.
		/// </summary>
		public static Brush GetPlayerRatingBrush(double rating)
		{
			if (rating < 1200) return new SolidBrush(Color.White);
			if (rating < 1400) return new SolidBrush(Color.Yellow);
			if (rating < 1600) return new SolidBrush(Color.Orange);
			if (rating < 1800) return new SolidBrush(Color.Red);
			if (rating < 2000) return new SolidBrush(Color.FromArgb(151, 77, 57));
			return new SolidBrush(Color.Black);
		}

		/// <summary>
		/// Only a rating sort can be affected by a rating change, so a name sort is left as it is.
		/// </summary>
		public void PlayerRatingUpdated(Player player)
		{
			if (sortByRatingItem.Checked)
				ForceSort();
		}
	}
}
