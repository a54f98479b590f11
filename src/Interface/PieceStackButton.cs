/*
 * A button that stands for a stack of same-type pieces and keeps a count. Paint draws only the
 * background and raises PaintRequested; the owner then draws the piece bitmap when the count is
 * above 0 and the number when it is above 1.
 */
using System;
using System.Drawing;
using Tempest.Messages;
namespace Tempest.Client.Interface
{	
	public class PieceStackButton : Button
	{
		public enum LabelDirection
		{
			Left = 0, Right = 1, Top = 2, Bottom = 3
		}
		private int numPieces = 0;
		public LabelDirection LabelPosition {get;set;}
		public Font Font {get;set;}
		public PieceType Type {get;set;}
		public int StackCount { get { return numPieces; } }
		private GdiBitmap gdiBitmap;

		public event PieceStackDelegate PaintRequested;
		public PieceStackButton(GdiBitmap image, PieceType type) : base(image.Base)
		{
			Font = new Font("Verdana", 12, FontStyle.Bold);
			Type = type;
			gdiBitmap = image;
		}
		public void Add()
		{
			numPieces++;
		}
		public void Remove()
		{
			numPieces--;
		}
		public void Clear()
		{
			numPieces = 0;
		}
		public override void Paint (Graphics g)
		{
			PaintBackground(g);
			if(PaintRequested != null)
				PaintRequested(this);
		}
		public void PaintBitmap(GdiContext context)
		{
			if(numPieces > 0)
			{
				context.Draw(gdiBitmap, X, Y, Width, Height);
			}
		}
		public void PaintText(Graphics g)
		{
			if(numPieces > 1)
			{
				// The font size scales with width at 10 points per 48 pixels, so a 24-pixel button
				// gets 5 points; it never goes below 1.
				using (Font font = new Font(Font.FontFamily, Math.Max((Width / 48.0f) * 10.0f, 1)))
					g.DrawString("" + numPieces, font, Brushes.DarkBlue, X, Y);
			}
		}
	}
}
