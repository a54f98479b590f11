/*
 * Holds a Graphics object's HDC plus a compatible memory DC so that GdiBitmaps can be drawn with
 * native GDI calls. The HDC stays taken from the Graphics until Dispose deletes the memory DC and
 * releases it, so the Graphics must not be drawn on in between.
 */
using System;
using System.Drawing;
namespace Tempest.Client
{
	public class GdiContext : IDisposable
	{
		private readonly Graphics graphics;
		private IntPtr deviceContext;
		private IntPtr memoryContext;
		public GdiContext (Graphics graphics)
		{
			this.graphics = graphics;
			deviceContext = graphics.GetHdc();
			memoryContext = Native.CreateCompatibleDC (deviceContext);
		}
		
		public void Draw (GdiBitmap bitmap, int x, int y, int width, int height)
		{
			bitmap.Paint(deviceContext, memoryContext, x, y, width, height);
		}
		
		public void Dispose ()
		{
			Dispose (true);
		}
		
		private void Dispose (bool disposing)
		{
			if (disposing)
			{
				Native.DeleteDC (memoryContext);
				graphics.ReleaseHdc (deviceContext);
			}
		}
		
		/// <summary>
		/// The finalizer passes false, so it deletes and releases nothing; only an explicit Dispose
		/// frees the DCs.
		/// </summary>
		~GdiContext ()
		{
			Dispose (false);
		}
	}
}
