#region Using Directives

using System;
using System.Windows.Forms;
using Bitmap = System.Drawing.Bitmap;

#endregion

namespace Tempest.Client
{
	namespace Interface
	{
		/// <summary>
		/// Represents a graphical control that can be rendered by a display about.
		/// </summary>
		public abstract class Widget
		{
			public int X { get; set; }
			public int Y { get; set; }
			public int Width { get; set; }
			public int Height { get; set; }
			public System.Drawing.Color BackColor { get; set; }
			public System.Drawing.Color ForeColor { get; set; }

			public event WidgetMouseEventDelegate MouseUp;
			public event WidgetMouseEventDelegate MouseDown;
			public event WidgetMouseEventDelegate MouseMove;

			/// <summary>
			/// Initializes a new instance of the <c>Widget</c> class.
			/// </summary>
			public Widget()
			{
				BackColor = System.Drawing.Color.Black;
				ForeColor = System.Drawing.Color.White;
			}

			/// <summary>
			/// Unlike down and up, a mouse move is passed on without a bounds check, so handlers
			/// also hear about moves outside the widget.
			/// </summary>
			public bool ProcessMouseMove(object sender, MouseEventArgs e)
			{
				return OnMouseMove(sender, e);
			}

			public bool ProcessMouseDown(object sender, MouseEventArgs e)
			{
				var bounds = new System.Drawing.Rectangle(X, Y, Width, Height);

				// Down and up count as handled only when the point is inside the widget and the
				// handler returns true; the base handlers always return false.
				if (bounds.Contains(e.Location) && OnMouseDown(sender, e))
					return true;

				return false;
			}

			public bool ProcessMouseUp(object sender, MouseEventArgs e)
			{
				var bounds = new System.Drawing.Rectangle(X, Y, Width, Height);

				if (bounds.Contains(e.Location) && OnMouseUp(sender, e))
					return true;

				return false;
			}

			/// <summary>
			/// Repaints this instance.
			/// </summary>
			public virtual void Paint(System.Drawing.Graphics g)
			{
				PaintBackground(g);
			}


			/// <summary>
			/// Fills the widget's background with its color.
			/// </summary>
			/// <param name="g">The graphics object to paint on.</param>
			protected virtual void PaintBackground(System.Drawing.Graphics g)
			{
				using (var brush = new System.Drawing.SolidBrush(BackColor))
					g.FillRectangle(brush, X, Y, Width, Height);
			}

			#region Methods
			/// <summary>
			/// The event is raised but false is still returned, so subclasses override this and
			/// return true to mark the event as handled.
			/// </summary>
			protected virtual bool OnMouseMove(object sender, MouseEventArgs e)
			{
				if (MouseMove != null)
					MouseMove(this, e);
				return false;
			}

			protected virtual bool OnMouseDown(object sender, MouseEventArgs e)
			{
				if (MouseDown != null)
					MouseDown(this, e);
				return false;
			}

			protected virtual bool OnMouseUp(object sender, MouseEventArgs e)
			{
				if (MouseUp != null)
					MouseUp(this, e);
				return false;
			}
			#endregion
		}

		/// <summary>
		/// Represents a clickable button with a defined bitmap image.
		/// </summary>
		public class Button : Widget
		{
			#region Declarations
			/// <summary>
			/// Represents the image to show as the button's
			/// default graphical representation.
			/// </summary>
			protected System.Drawing.Image image;
			#endregion

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <c>Button</c> class with the specified
			/// image.
			/// </summary>
			/// <param name="image">The image to use as the button's face.</param>
			public Button(System.Drawing.Image image)
			{
				this.image = image;
			}
			#endregion

			#region Methods

			/// <summary>
			/// Paints the button.
			/// </summary>
			/// <param name="g">The graphics object to paint it on.</param>
			public override void Paint(System.Drawing.Graphics g)
			{
				// The background is filled first so that any transparent parts of the image show
				// BackColor; the image is stretched to fill the widget's bounds.
				base.Paint(g);

				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				g.DrawImage(image, X, Y, Width, Height);
			}
			#endregion
		}
	}
}
