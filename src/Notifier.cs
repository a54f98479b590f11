#region Using Directives
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
#endregion

namespace Tempest.Client
{
	public class Notifier : Form
	{
		private IContainer components;

		private Label label1;

		/// <summary>
		/// Represents the text box that displays the notifications.
		/// </summary>
		private ChatBox notificationBox;
		
		/// <summary>
		/// Represents the lock object to work with when changing the status of this notifier.
		/// </summary>
		private object statusLock = new object();

		/// <summary>
		/// Represents the fade timer used to fade the notifier in and out.
		/// </summary>
		private Timer fadeTimer;

		/// <summary>
		/// Represents the timer object that ticks until the notifier fades out.
		/// </summary>
		private Timer displayTimer;

		/// <summary>
		/// Represents the time the last fade update occured from the fade timer.
		/// </summary>
		private long lastFadeTick;

		/// <summary>
		/// Determines whether the notifier is fading in or out.
		/// </summary>
		private bool fadingIn;

		/// <summary>
		/// The stopwatch to use for fading purposes.
		/// </summary>
		Stopwatch fadeStopwatch = new Stopwatch();

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose( );
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.notificationBox = new Tempest.Client.ChatBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.RoyalBlue;
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Margin = new System.Windows.Forms.Padding(0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 21);
			this.label1.TabIndex = 1;
			this.label1.Text = "Tempest";
			// 
			// notificationBox
			// 
			this.notificationBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.notificationBox.BackColor = System.Drawing.Color.White;
			this.notificationBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.notificationBox.Cursor = System.Windows.Forms.Cursors.Default;
			this.notificationBox.Location = new System.Drawing.Point(8, 33);
			this.notificationBox.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
			this.notificationBox.Name = "notificationBox";
			this.notificationBox.ReadOnly = true;
			this.notificationBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.notificationBox.Size = new System.Drawing.Size(277, 82);
			this.notificationBox.TabIndex = 2;
			this.notificationBox.Text = "";
			// 
			// Notifier
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(294, 124);
			this.Controls.Add(this.notificationBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "Notifier";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Notifier";
			this.Load += new System.EventHandler(this.Notifier_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		/// <summary>
		/// Gets or sets the time in seconds to fade notifications in or out.
		/// </summary>
		public double FadeTime
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the time in milliseconds to display notifications.
		/// </summary>
		public int DisplayTime
		{
			// The display timer is created in Notifier_Load, so this property only works after the
			// form has loaded.
			get { return displayTimer.Interval; }
			set { displayTimer.Interval = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <c>Notifier</c> class.
		/// </summary>
		public Notifier()
		{
			InitializeComponent();

			// Basic properties.
			ControlBox = false;
			Text = string.Empty;
		}

		/// <summary>
		/// Event handler for the Load event on the notifier form.
		/// </summary>
		private void Notifier_Load( object sender, EventArgs e )
		{
			// Display settings.
			notificationBox.SelectionTabs = new int[] { 60 };
			// The hanging indent matches the 60 tab stop, so wrapped lines of a notification line
			// up after the timestamp column.
			notificationBox.SelectionHangingIndent = 60;
			// The form starts hidden and fully transparent; FadeIn makes it visible and then
			// raises the opacity.
			Visible = false;
			Opacity = 0;

			// Animation settings.
			FadeTime = 0.5;

			fadeTimer = new System.Windows.Forms.Timer();
			// Each 20 ms tick moves the opacity by the real elapsed time divided by FadeTime, so a
			// fade takes about FadeTime seconds however late the ticks come.
			fadeTimer.Interval = 20;
			fadeTimer.Tick += new EventHandler( fadeTimer_Tick );

			displayTimer = new System.Windows.Forms.Timer();
			displayTimer.Interval = 10000;
			displayTimer.Tick += new EventHandler( displayTimer_Tick );
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
		}

		public void ConnectEvents(Client client)
		{
			if(Settings.NotifyOnPlayerConnected)
				client.PlayerConnected += new PlayerEventDelegate( client_PlayerConnected );
			if(Settings.NotifyOnPlayerDisconnected)
				client.PlayerDisconnected += new PlayerEventDelegate( client_PlayerDisconnected );
			if(Settings.NotifyOnNewLobby)
				client.LobbyCreated += new LobbyEventDelegate( client_LobbyCreated );
			if(Settings.NotifyOnPrivateMessage)
				client.PrivateMessageReceived += new PrivateMessageEventDelegate( client_PrivateMessageReceived );
			if(Settings.NotifyOnPlayerJoinedLobby)
				client.PlayerJoinedMyLobby += new PlayerEventDelegate(client_PlayerJoinedMyLobby);
		}

		public void DisconnectEvents(Client client)
		{
			// Every handler is removed whether or not it was added, which makes Reset's
			// remove-then-add safe; removing a handler that was never added does nothing.
			client.PlayerConnected -= new PlayerEventDelegate( client_PlayerConnected );
			client.PlayerDisconnected -= new PlayerEventDelegate( client_PlayerDisconnected );
			client.LobbyCreated -= new LobbyEventDelegate( client_LobbyCreated );
			client.PrivateMessageReceived -= new PrivateMessageEventDelegate( client_PrivateMessageReceived );
			client.PlayerJoinedMyLobby -= new PlayerEventDelegate(client_PlayerJoinedMyLobby);
		}
		

		/// <summary>
		/// Resets the notifier back to its default state.
		/// </summary>
		public void Reset( Client client )
		{
			DisconnectEvents(client);
			// Events are attached again so that changed notification settings take effect.
			ConnectEvents(client);

			lock (statusLock)
			{
				if (fadeTimer != null)
					fadeTimer.Stop();
				if (displayTimer != null)
					displayTimer.Stop();
			}
			
			Opacity = 0;
		}

		public void Appear()
		{
			FadeIn();
		}


		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			Native.RECT desktopWorkingArea;

			IntPtr trayWnd = Native.FindWindow("Shell_TrayWnd", "");
			// The popup is placed against a taskbar at the bottom of the screen: right edges
			// aligned and the bottom at the taskbar's top. If the taskbar is not found, or stands
			// at the top or a side, the bottom right corner of the primary screen's working area
			// is used instead.
			if (trayWnd != IntPtr.Zero && Native.GetWindowRect(trayWnd, out desktopWorkingArea)
				&& desktopWorkingArea.Top >= Screen.PrimaryScreen.WorkingArea.Bottom)
			{
				Location = new Point(desktopWorkingArea.Right - Width, 
									 desktopWorkingArea.Top - Height);
			}
			else
			{
				Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - Width,
									 Screen.PrimaryScreen.WorkingArea.Bottom - Height);
			}
		}

		private void client_PlayerConnected(Player player)
		{
			AddNotification( player.Name + " connected." );
			FadeIn();
		}

		private void client_PlayerDisconnected(Player player)
		{
			AddNotification( player.Name + " disconnected." );
			FadeIn();
		}

		private void client_LobbyCreated(Lobby lobby)
		{
			AddNotification( "A new " + Util.GetGameTypeName( lobby.GameType ) + " table is available.");
			FadeIn();
		}

		private void client_PrivateMessageReceived(string sender, string message)
		{
			AddNotification( "<" + sender + " whispers> " + message );
			FadeIn();
		}

		private void client_PlayerJoinedMyLobby(Player player)
		{
			AddNotification( player.Name + " joined your table.");
			FadeIn();
		}

		/// <summary>
		/// Fades in the notifier from the completely transparent state.
		/// </summary>
		private void FadeIn()
		{
			Visible = true;

			// Pop the notifier to the top.
			TopMost = true;
			BringToFront();
			TopMost = false;

			lock (statusLock)
			{
				fadingIn = true;
				// A new notification stops the display countdown; it starts again once the fade-in
				// completes.
				displayTimer.Stop();
				// If a fade is already running, only its direction changes, so the opacity carries
				// on from where it is and does not jump.
				if (!fadeTimer.Enabled)
				{
					fadeTimer.Start();
					fadeStopwatch.Reset();
					fadeStopwatch.Start();
					lastFadeTick = 0;
				}
			}
		}

		/// <summary>
		/// Fades out the notifier until the form is invisible.
		/// </summary>
		private void FadeOut()
		{
			lock (statusLock)
			{
				fadingIn = false;
				displayTimer.Stop();
				if (!fadeTimer.Enabled)
				{
					fadeTimer.Start();
					fadeStopwatch.Reset();
					fadeStopwatch.Start();
					lastFadeTick = 0;
				}
			}
		}

		/// <summary>
		/// Event handler for the Tick event on the fade timer.
		/// </summary>
		private void fadeTimer_Tick( object sender, EventArgs e )
		{
			lock (statusLock)
			{
				MethodInvoker invoker = null;

				bool doneFading = false;

				// The time in seconds that has elapsed since this function was last called.
				double elapsedTime = (double)(fadeStopwatch.ElapsedTicks - lastFadeTick) / Stopwatch.Frequency;

				// Measure the increment to use on opacity for fading.
				double opacityAdd = elapsedTime / FadeTime;

				// Save the current tick time.
				lastFadeTick = fadeStopwatch.ElapsedTicks;

				// Determine whether to fade in or out.
				if (fadingIn)
				{
					// Setup the invoker delegate.
					invoker = new MethodInvoker(() =>
					{
						Opacity += opacityAdd;

						if (Opacity >= 1)
							doneFading = true;
					});
				}
				else
				{
					// Setup the invoker delegate.
					invoker = new MethodInvoker(() =>
					{
						Opacity -= opacityAdd;

						if (Opacity <= 0)
							doneFading = true;
					});
				}

				// Increase the opacity or decrease the opacity (depending on state).
				this.Invoke(invoker);

				// At the end of a fade-out the form is hidden; at the end of a fade-in the
				// countdown to fading out begins.
				if (doneFading)
				{
					// Stop the fade timer.
					fadeTimer.Stop();

					// If the notifier is fading out, make the notifier invisible.
					if (!fadingIn)
					{
						Visible = false;
					}
					else
					{
						// Start counting down until the notifier fades away.
						displayTimer.Start();
					}
				}
			}
		}

		/// <summary>
		/// Event handler for the Tick event on the display timer.
		/// </summary>
		private void displayTimer_Tick( object sender, EventArgs e )
		{
			// Initiate the fade out.
			FadeOut();
		}

		public void AddNotification(string text)
		{
			//Add the text
			if (notificationBox.Text.Length != 0)
			{
				notificationBox.AppendText("\n");
			}
			notificationBox.AppendText("[" + DateTime.Now.ToShortTimeString().ToLower() + "]");
			// The message text starts here, after the timestamp, and that start position is used
			// to select the message below.
			int startLength = notificationBox.Text.Length;
			notificationBox.AppendText("\t" + text);

			//Select the message, then move the caret to the end
			notificationBox.Select(startLength, text.Length);
			// Moving the selection to the end puts the caret after the newest line, so
			// ScrollToCaret shows it.
			notificationBox.Select(notificationBox.Text.Length, 1);
			
			//Autoscroll
			notificationBox.ScrollToCaret();
		}
	}
}
