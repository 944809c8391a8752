using System;
using System.Resources;
using System.Runtime.InteropServices;

namespace DPTopologyApp.Common
{
    public static class Utils
    {
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;
        private const int MDT_EFFECTIVE_DPI = 0;
        private static readonly ResourceManager m_strings = new ResourceManager("DPTopologyApp.Resources.Strings", typeof(Utils).Assembly);

        /// <summary>
        /// The string resource, or "" when there is none: callers hide a control whose text is "".
        /// </summary>
        public static string LoadResource(string key)
        {
            return m_strings.GetString(key) ?? "";
        }

        /// <summary>
        /// The system DPI as a scale factor (DPI / 96).
        /// </summary>
        public static void GetDPI(ref double dpiX, ref double dpiY)
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            dpiX = GetDeviceCaps(hdc, LOGPIXELSX) / 96.0;
            dpiY = GetDeviceCaps(hdc, LOGPIXELSY) / 96.0;
            ReleaseDC(IntPtr.Zero, hdc);
        }

        /// <summary>
        /// The DPI of the monitor holding the window with that title, as a scale factor (DPI / 96).
        /// The values stay as they are when it can't be read.
        /// </summary>
        public static void GetPerMonitorDPI(ref double dpiX, ref double dpiY, string windowTitle)
        {
            IntPtr monitor = MonitorFromWindow(FindWindow(null, windowTitle), (int)MF_FLAGS.MONITOR_DEFAULTTONEAREST);
            uint monitorDpiX;
            uint monitorDpiY;
            if (0 == GetDpiForMonitor(monitor, MDT_EFFECTIVE_DPI, out monitorDpiX, out monitorDpiY))
            {
                dpiX = monitorDpiX / 96.0;
                dpiY = monitorDpiY / 96.0;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int index);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);
        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);
    }
}
