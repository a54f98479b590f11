/*
 * Keeps an original Bitmap and a scaled 32-bit ARGB copy of it, plus a GDI bitmap handle made from
 * that copy, and alpha-blends the handle onto a device context. Paint calls Resize whenever the
 * requested size differs from the copy, so drawing at a steady size reuses one handle. The handle
 * is released on each rebuild, in Dispose and in the finalizer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;

namespace Tempest.Client {
    public class GdiBitmap: IDisposable {
        private readonly Bitmap stockSprite;
        private Bitmap workingSprite;
        public bool Disposed { get; set; }

        public Bitmap Base { get { return stockSprite; } }

        public GdiBitmap(Bitmap image) {
            stockSprite = image;
            Resize(stockSprite.Width, stockSprite.Height);
        }

        public void Paint(IntPtr deviceContext, IntPtr memoryContext, int x, int y, int width, int height) {
            if (width != workingSprite.Width || height != workingSprite.Height) { Resize(width, height); }

            var blend = new Native.BLENDFUNCTION(0, 0, 255, Native.AC_SRC_ALPHA);
            // The handle has to be selected into the memory context before AlphaBlend reads from
            // it; the caller owns both contexts.
            Native.SelectObject(memoryContext, hbitmap);
            Native.AlphaBlend(deviceContext, x, y, width, height, memoryContext, 0, 0, workingSprite.Width, workingSprite.Height, blend);
        }

        public void Resize(int width, int height) {
            if (hbitmap != IntPtr.Zero) {
                Native.DeleteObject(hbitmap);
                hbitmap = IntPtr.Zero;
            }

            if (workingSprite != null) {
                workingSprite.Dispose();
                workingSprite = null;
            }

            // Bitmap rejects zero or negative sizes, so Resize(0, 40) builds a 1x40 copy.
            width = Math.Max(1, width);
            height = Math.Max(1, height);

            workingSprite = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(workingSprite);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(stockSprite, 0, 0, workingSprite.Width, workingSprite.Height);
            g.Dispose();
            // GetHbitmap creates a new GDI object on every call, which is why the previous one is
            // deleted at the top of this method.
            hbitmap = workingSprite.GetHbitmap(Color.Black);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            if (disposing) {
                if (workingSprite != null) {
                    workingSprite.Dispose();
                    workingSprite = null;
                }
            }
            // Runs on both paths because the handle is unmanaged; from the finalizer only the
            // handle is touched, not workingSprite.
            if (hbitmap != IntPtr.Zero) {
                Native.DeleteObject(hbitmap);
                hbitmap = IntPtr.Zero;
            }
        }

        ~ GdiBitmap() {
            Dispose(false);
        }

        private IntPtr hbitmap = IntPtr.Zero;
    }
}
