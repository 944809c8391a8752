/*
 * Declares the message and flag values and the sequentially laid out structures that native window
 * and monitor calls read and write. Field order is the memory layout, so fields must not be
 * reordered or added.
 */
using System.Runtime.InteropServices;

namespace DPTopologyApp
{
    public enum WM_MSGS
    {
        /// <summary>
        /// The lParam of this message points to a MINMAXINFO that the window may change to set its
        /// maximized and tracking size limits.
        /// </summary>
        WM_GETMINMAXINFO = 0x24
    }

    public enum MF_FLAGS
    {
        /// <summary>
        /// Utils.GetPerMonitorDPI passes this so that a window on no monitor maps to the nearest
        /// monitor instead of a null handle.
        /// </summary>
        MONITOR_DEFAULTTONEAREST = 2
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        /// <summary>
        /// Reserved; it must stay so the points after it sit at their native offsets.
        /// </summary>
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    /// <summary>
    /// RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowCoordinates
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Width and Height are properties, not fields, so they add nothing to the marshaled size.
        /// For example, Left 100 and Right 1380 give a Width of 1280.
        /// </summary>
        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }
    }

    /// <summary>
    /// A class, so GetMonitorInfo fills it through the reference; cbSize is preset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MONITORINFO
    {
        /// <summary>
        /// Preset to the marshaled size of 40 bytes: 4 for cbSize, 16 for each of the two
        /// rectangles and 4 for dwFlags.
        /// </summary>
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public WindowCoordinates rcMonitor;
        public WindowCoordinates rcWork;
        public int dwFlags;
    }

    /// <summary>
    /// WINDOWPLACEMENT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowProperties
    {
        /// <summary>
        /// Unlike MONITORINFO.cbSize, length has no preset, and as a struct field it starts at 0.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public WindowCoordinates normalPosition;
    }

    /// <summary>
    /// The stored window placement: WINDOWPLACEMENT with a normal position for each orientation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GfxWindowProperties
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        /// <summary>
        /// It has two rectangles where WINDOWPLACEMENT has one, so this layout is longer than
        /// WindowProperties and is not the native WINDOWPLACEMENT layout.
        /// </summary>
        public WindowCoordinates landscapePosition;
        public WindowCoordinates portraitPosition;
    }
}
