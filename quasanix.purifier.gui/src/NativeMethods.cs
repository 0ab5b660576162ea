using System;
using System.Runtime.InteropServices;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// The Windows functions the desktop program calls: default printer, GDI object release,
    /// window capture and the window under a screen point.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetDefaultPrinter(string name);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, uint nFlags);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
        private static extern IntPtr windowFromPoint(POINT point);

        /// <summary>The handle of the window at the screen point (in whole pixels).</summary>
        internal static IntPtr WindowFromPoint(System.Windows.Point point)
        {
            return windowFromPoint(new POINT { X = (int)point.X, Y = (int)point.Y });
        }
    }
}
