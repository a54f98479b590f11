/*
 * Declares the Win32 functions and structures used for finding windows and for alpha-blending
 * bitmaps through GDI. The functions are plain P/Invoke entry points into user32, gdi32 and
 * msimg32. Callers manage the returned handles themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Tempest.Client
{
    /// <summary>
    /// The Win32 calls the client makes: taskbar lookup for the notifier and alpha blending of the
    /// piece bitmaps.
    /// </summary>
    internal static class Native
    {
        /// <summary>
        /// Set as BLENDFUNCTION.AlphaFormat, it tells AlphaBlend that the source bitmap has
        /// per-pixel, premultiplied alpha.
        /// </summary>
        public const byte AC_SRC_ALPHA = 0x01;

        /// <summary>
        /// Sequential layout matches the native RECT field order; Right and Bottom are exclusive
        /// edges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// In Win32, BlendFlags must be zero, and a SourceConstantAlpha of 255 leaves only the
        /// per-pixel alpha in effect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;

            public BLENDFUNCTION(byte op, byte flags, byte alpha, byte format)
            {
                BlendOp = op;
                BlendFlags = flags;
                SourceConstantAlpha = alpha;
                AlphaFormat = format;
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero when no matching window exists.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// A DC created here must be released with DeleteDC, not ReleaseDC.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        /// <summary>
        /// Returns the previously selected object, which should be selected back before the DC is
        /// deleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr obj);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteDC(IntPtr hdc);

        /// <summary>
        /// Returns false on failure, for example when the source rectangle lies outside the source
        /// bitmap.
        /// </summary>
        [DllImport("msimg32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int widthDest, int heightDest,
            IntPtr hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, BLENDFUNCTION blend);
    }
}
