/*
 * Panel that draws a fixed legend of rating bands, each row a coloured square and a label. The
 * colours come from PlayerListBox.GetPlayerRatingBrush, called with one sample rating chosen
 * inside each labelled range.
 */
using System.Drawing;
using System.Windows.Forms;
using Tempest;
namespace Tempest.Client
{
	internal class RatingsLegend : Panel
	{
    	/// <summary>
    	/// User painting with optimized double buffering and redraw on resize avoids flicker when
    	/// the legend is resized.
    	/// </summary>
    	public RatingsLegend()
    	{
    		this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
    			| ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    	}
		protected override void OnPaint(PaintEventArgs e)
		{
			int x = 5, y;
			// A single text brush is shared by all rows and disposed at the end, while each band
			// brush is disposed right after its square is filled.
			Brush brush = new SolidBrush(ForeColor);
			
			// Rows are 15 pixels apart. Each label starts 15 pixels right of its 11-pixel square
			// and 3 pixels higher, to line up with it.
			y = 5;
			using (Brush band = PlayerListBox.GetPlayerRatingBrush(2100))
				e.Graphics.FillRectangle(band, x, y, 11, 11);
			e.Graphics.DrawRectangle(Pens.Black, x, y, 11, 11);
			e.Graphics.DrawString("≥2000", Font, brush, x + 15, y - 3);
			
			y = 20;
			using (Brush band = PlayerListBox.GetPlayerRatingBrush(1900))
				e.Graphics.FillRectangle(band, x, y, 11, 11);
			e.Graphics.DrawRectangle(Pens.Black, x, y, 11, 11);
			// Sample 1900 lies inside 1800 to 1999, and each row below follows the same pattern,
			// such as 1700 for 1600 to 1799.
			e.Graphics.DrawString("1800-1999", Font, brush, x + 15, y - 3);

			y = 35;
			using (Brush band = PlayerListBox.GetPlayerRatingBrush(1700))
				e.Graphics.FillRectangle(band, x, y, 11, 11);
			e.Graphics.DrawRectangle(Pens.Black, x, y, 11, 11);
			e.Graphics.DrawString("1600-1799", Font, brush, x + 15, y - 3);
			
			y = 50;
			using (Brush band = PlayerListBox.GetPlayerRatingBrush(1500))
				e.Graphics.FillRectangle(band, x, y, 11, 11);
			e.Graphics.DrawRectangle(Pens.Black, x, y, 11, 11);
			e.Graphics.DrawString("1400-1599", Font, brush, x + 15, y - 3);

			y = 65;
			using (Brush band = PlayerListBox.GetPlayerRatingBrush(1300))
				e.Graphics.FillRectangle(band, x, y, 11, 11);
			e.Graphics.DrawRectangle(Pens.Black, x, y, 11, 11);
			e.Graphics.DrawString("1200-1399", Font, brush, x + 15, y - 3);

			y = 80;
			using (Brush band = PlayerListBox.GetPlayerRatingBrush(1100))
				e.Graphics.FillRectangle(band, x, y, 11, 11);
			e.Graphics.DrawRectangle(Pens.Black, x, y, 11, 11);
			e.Graphics.DrawString("<1200", Font, brush, x + 15, y - 3);
			
			// The provisional row uses a fixed light green, not a rating-derived brush.
			y = 95;
			e.Graphics.FillRectangle(Brushes.LightGreen, x, y, 11, 11);
			e.Graphics.DrawRectangle(Pens.Black, x, y, 11, 11);
			e.Graphics.DrawString("provisional", Font, brush, x + 15, y - 3);
			brush.Dispose();
		}
	}
}
