/*
 * Shows the DisplayPort topology of a chosen port as a tree, lets the user pick which displays get
 * the port's streams, and sends the choice to the driver through CDPTopologyApp. The constructor
 * reads minimum window sizes from the registry. OnSourceInitialized hooks the window procedure and
 * restores a saved placement, and every WM_GETMINMAXINFO then recomputes position, size limits and
 * the landscape or portrait layout. DPTopologyWindowLoaded creates the app bar buttons and the
 * static m_dpTopology before it loads the topology, because later handlers read both. Driver,
 * power and device events rebuild the tree through a zero-interval dispatcher timer. On close, the
 * placement is written back to the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Media;
using System.Threading;
using MetroIntelGenericUIFramework.UserControls;
using MetroIntelGenericUIFramework.CustomControls;
using MetroIntelGenericUIFramework.Common;
using MetroIntelGenericUIFramework.Common.Delegates;
using igfxEMLib;
using igfxDHLib;
using DPTopologyApp;
using DPTopologyApp.DataHandler;
using DPTopologyApp.GUI.UserControls;
using System.Windows.Threading;
using System.Windows.Input;
using DPTopologyApp.Common;

namespace DPTopologyApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroStyledWindow
    {
        #region Defines
        /// <summary>
        /// Compared with the selected port's NumberOfStreamsSupported in
        /// GetDpTopologySelectionSubTitleString to choose the subtitle resource; any other stream
        /// count gives a null subtitle.
        /// </summary>
        private const int MAXACTIVEDISPLAYS_2  = 2; // max active displays connected
        private const int MAXACTIVEDISPLAYS_3 = 3; // max active displays connected
        private const int WM_DISPLAYCHANGE = 126;
        /// <summary>
        /// WindowProc refreshes the topology when this message arrives with a nonzero wParam.
        /// </summary>
        private const int WM_DP_EVENTMANAGER_LISTENER = 32893;
        /// <summary>
        /// When this message carries PBT_APMRESUMESUSPEND in wParam, WindowProc reloads the
        /// topology through UpdateDPTopologyStatus.
        /// </summary>
        private const int WM_POWERBROADCAST = 536;
        private const int PBT_APMRESUMESUSPEND = 7;
        /// <summary>
        /// Static, so it is shared by every instance. GetWPFrom sets it from the working area of
        /// the current screen, and SetMinMaxSize sets it from the computed maximum size. GetGWPFrom
        /// reads it to choose which saved position slot gets the window's normal position.
        /// </summary>
        public static bool IsLandscape = true;

        /// <summary>
        /// Used as a one-shot timer. EMListener_ChangeEvent starts it with a zero interval, and
        /// RefreshUI stops it on the first tick, so the refresh runs later from the dispatcher
        /// queue and not inside the hook or event callback that asked for it.
        /// </summary>
        private DispatcherTimer DPTopologyRefreshTimer = new DispatcherTimer();
        private DispatcherTimer RefreshTimer = new DispatcherTimer();
        /// <summary>
        /// Root of the tree bound to sampleTreeView. GetDPTopology clears and refills this same
        /// instance, so the binding set once in UpdateDPTopology keeps working.
        /// </summary>
        ObservableCollection<CNode> _nodes = new ObservableCollection<CNode>();
        #endregion

        #region Member Variables
        /// <summary>
        /// Zero-based index into topologyList. topologyData.selectedPort holds the same choice
        /// one-based, so port 2 pairs with index 1.
        /// </summary>
        private int selectedPortIndex = 0;
        /// <summary>
        /// Created in DPTopologyWindowLoaded and null before that. Its IsEnabled state also marks
        /// unapplied display selections: port_Checked reads it, DisplayClicked sets it, and
        /// ApplyChanges and RefreshUI clear it.
        /// </summary>
        private MetroIntelGenericUIFramework.UserControls.AppBarButton applyButton = null;
        private MetroIntelGenericUIFramework.UserControls.AppBarButton zoomInButton = null;
        private MetroIntelGenericUIFramework.UserControls.AppBarButton zoomOutButton = null;
        private MetroIntelGenericUIFramework.UserControls.AppBarButton getDisplayNamesButton = null;
        /// <summary>
        /// showCmd values. OnSourceInitialized replaces a stored minimized state with normal, so
        /// the window does not reopen minimized.
        /// </summary>
        const int SwShownormal = 1;
        const int SwShowminimized = 2;
        private ObservableCollection<System.Windows.Media.ImageSource> _zoomInButtonImages;
        private ObservableCollection<System.Windows.Media.ImageSource> _zoomOutButtonImages;
        private ObservableCollection<System.Windows.Media.ImageSource> _GetDisplayNameButtonImages;
        /// <summary>
        /// Refilled from Screen.AllScreens on every GetScreen call.
        /// </summary>
        private volatile System.Windows.Forms.Screen[] screens;
        /// <summary>
        /// Baseline size of the tree group box. Zoom-out never shrinks below it. InitTreeViewer and
        /// scrollColumn_SizeChanged reset it.
        /// </summary>
        private double treeGrpBoxHeight;
        private double treeGrpBoxWidth;
        /// <summary>
        /// port_Checked sets this before it re-checks the previous port in code. The Checked event
        /// raised by that assignment is then ignored once, and the flag is cleared.
        /// </summary>
        public bool bPortCheckedEventHandled = false;
        /// <summary>
        /// Guards the one-time creation of the app bar buttons and m_dpTopology in
        /// DPTopologyWindowLoaded.
        /// </summary>
        private bool bIsInitialized;
        #endregion

        #region Public Members
        /// <summary>
        /// Static topology state shared by all handlers: port count, per-port topology list,
        /// selected port and active displays. It is created in DPTopologyWindowLoaded, and any
        /// handler that reads it before then finds null.
        /// </summary>
        public static DPTopologyData m_dpTopology;
        /// <summary>
        /// The setter replaces the collection and raises PropertyChanged for "Nodes". Clearing in
        /// place, as GetDPTopology does, raises no property change.
        /// </summary>
        public ObservableCollection<CNode> Nodes
        {
            get { return _nodes; }
            set
            {
                _nodes = value;
                OnPropertyChanged("Nodes");
            }
        }
        #endregion

        #region Property Changed Event

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when there is at least one subscriber.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Added as an HwndSource hook in OnSourceInitialized. It always returns IntPtr.Zero and
        /// never sets handled to true, so every message still reaches the default processing.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // WmGetMinMaxInfo rewrites the MINMAXINFO that lParam points to in place. handled
                // stays false, so the system goes on to use the edited structure.
                case (int)WM_MSGS.WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = false;
                    break;
                case WM_DP_EVENTMANAGER_LISTENER:
                    if (IntPtr.Zero != wParam)
                    {
                        EMListener_ChangeEvent();
                    }
                    break;
                case WM_POWERBROADCAST:
                    {
                        // Only the resume-from-suspend notification reloads the topology. Other
                        // power events pass through.
                        if (PBT_APMRESUMESUSPEND == wParam.ToInt32())
                        {
                            UpdateDPTopologyStatus();
                        }
                    }
                    break;
            }
            return IntPtr.Zero;
        }


        /// <summary>
        /// The per-monitor query runs from version 6.3 on, including any Major above 6. Earlier
        /// versions use the system-wide query. dpiX and dpiY multiply WPF units into screen
        /// pixels; their initial value of 1 leaves sizes unchanged.
        /// </summary>
        public void CallGetDPI()
        {

            Version winVersion = System.Environment.OSVersion.Version;

            if ((6 < winVersion.Major) || ((6 == winVersion.Major) && (3 <= winVersion.Minor)))
            {
                Utils.GetPerMonitorDPI(ref dpiX, ref dpiY, base.Title);
            }
            else
            {
                Utils.GetDPI(ref dpiX, ref dpiY);
            }
        }
        /// <summary>
        /// Sequential layout in the order size, monitor rectangle, work rectangle, flags. size must
        /// hold Marshal.SizeOf of the struct before it is passed to GetMonitorInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MonitorInfo
        {
            public uint size;
            public MonitorInfoRect monitor;
            public MonitorInfoRect work;
            public uint flags;

            /// <summary>
            /// True only when all four edges of the monitor rectangle equal screen.Bounds exactly.
            /// The working area is not compared.
            /// </summary>
            public bool SameAs(System.Windows.Forms.Screen screen)
            {
                if (monitor.left == screen.Bounds.Left)
                {
                    if (monitor.right == screen.Bounds.Right)
                    {
                        if (monitor.top == screen.Bounds.Top)
                        {
                            if (monitor.bottom == screen.Bounds.Bottom)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Picks the screen whose working area covers most of the window. It converts the window's
        /// WPF size and position to pixels with dpiX and dpiY, caps the size by the smallest
        /// working area, then scores each screen by overlap.
        /// </summary>
        private System.Windows.Forms.Screen GetScreen()
        {
            //The Screen object will return a virtual screen size for multiple monitors.
            screens = System.Windows.Forms.Screen.AllScreens;

            //Reference: In a no mode window, multiple monitors, a window moves
            // to the monitor with the maximum coverage on the window.
            // http://msdn.microsoft.com/en-us/library/windows/desktop/dd145064.aspx

            CallGetDPI();
            double windowWidth = Application.Current.MainWindow.ActualWidth * dpiX;
            double windowHeight = Application.Current.MainWindow.ActualHeight * dpiY;
            double minWidth = setMinWidthFromRegistry;
            double minHeight = setMinHeightFromRegistry;
            foreach (System.Windows.Forms.Screen s in screens)
            {
                // Takes the longer side of each working area as width and the shorter as height,
                // so minWidth and minHeight end as the smallest long and short sides over all
                // screens, capped by the registry minimums. For example, an 800x600 screen with
                // minimums 1024x768 gives 800 and 600.
                int widthWorkArea = s.WorkingArea.Width > s.WorkingArea.Height ? s.WorkingArea.Width : s.WorkingArea.Height;
                int heightWorkArea = s.WorkingArea.Width > s.WorkingArea.Height ? s.WorkingArea.Height : s.WorkingArea.Width;

                if (widthWorkArea < minWidth)
                    minWidth = widthWorkArea;
                if (heightWorkArea < minHeight)
                    minHeight = heightWorkArea;
            }
            /*
            *to find out which monitor is the current using the window's moved from the current monitor to the new one.
            */
            double width, height;
            // A wide window is capped by minWidth and minHeight. A tall window has its width
            // capped by minHeight and its height by minWidth. For example, a 1200x900 window with
            // caps 1024x768 gives width 1024 and height 768.
            if (windowWidth > windowHeight)
            {
                width = windowWidth < minWidth ? windowWidth : minWidth;
                height = windowHeight < minHeight ? windowHeight : minHeight;
            }
            else
            {
                width = windowWidth < minHeight ? windowWidth : minHeight;
                height = windowHeight < minWidth ? windowHeight : minWidth;
            }
            // For a tall window the two values are swapped. A 700x1100 window with caps 1024x768
            // gives width 700 and height 1024, then actualWidth 1024 and actualHeight 700.
            double actualWidth = (windowWidth > windowHeight) ? width : height;
            double actualHeight = (windowWidth > windowHeight) ? height : width;

            // The rectangle's edges are in pixels, measured from the window's WPF Left and Top
            // scaled by the DPI factors.
            double left = Application.Current.MainWindow.Left * dpiX;
            double right = left + actualWidth;
            double top = Application.Current.MainWindow.Top * dpiY;
            double bottom = top + actualHeight;

            // Centre of the rectangle. Only Case 5 uses it.
            double ptX = left + (right - left) / 2;
            double ptY = top + (bottom - top) / 2;

            //Find the area where monitor covers the maximum area of our window
            double area = 0;
            int index = 0;
            // Cases 1 to 4 test whether the top-left, top-right, bottom-left or bottom-right
            // corner lies inside the working area, edges included. The first match scores the
            // overlap, and bFlag skips the later cases. Only a strictly larger area replaces the
            // best so far, so ties keep the earlier screen.
            for (int i = 0; i < screens.Length; i++)
            {
                bool bFlag = false;

                int workRight = screens[i].WorkingArea.Right;
                int workLeft = screens[i].WorkingArea.Left;
                int workBottom = screens[i].WorkingArea.Bottom;
                int workTop = screens[i].WorkingArea.Top;

               // The window rectangle clipped to this screen's working area.
               double tmpRight = right < workRight ? right : workRight;
               double tmpBottom = bottom < workBottom ? bottom : workBottom;
               double tmpLeft = left > workLeft ? left : workLeft;
               double tmpTop = top > workTop ? top : workTop;

                //Case-1:
                if (left >= workLeft && left <= workRight && top >= workTop && top <= workBottom)
                {
                    bFlag = true;
                    // Window 1800..2800 by 100..868 against area 0..1920 by 0..1040:
                    // (1920-1800)*(868-100) = 92160. On a second area 1920..3840, Case 2 gives
                    // (2800-1920)*768 = 675840, and that screen wins.
                    double actual = (tmpRight - left) * (tmpBottom - top);
                    if (actual > area)
                    {
                        area = actual;
                        index = i;
                    }
                }
                //Case-2:
                if (bFlag == false)
                {
                    if (right >= workLeft && right <= workRight && top >= workTop && top <= workBottom)
                    {
                        bFlag = true;
                        double actual = (right - tmpLeft) * (tmpBottom - top);
                        if (actual > area)
                        {
                            area = actual;
                            index = i;
                        }
                    }
                }

                //Case-3:
                if (bFlag == false)
                {
                    if (left >= workLeft && left <= workRight && bottom >= workTop && bottom <= workBottom)
                    {
                        bFlag = true;
                        double actual = (tmpRight - left) * (bottom - tmpTop);
                        if (actual > area)
                        {
                            area = actual;
                            index = i;
                        }
                    }
                }

                //Case-4:
                if (bFlag == false)
                {
                    if (right >= workLeft && right <= workRight && bottom >= workTop && bottom <= workBottom)
                    {
                        bFlag = true;
                        double actual = (right - tmpLeft) * (bottom - tmpTop);
                        if (actual > area)
                        {
                            area = actual;
                            index = i;
                        }
                    }
                }

                //Case-5:
                if (bFlag == false)
                {
                    // Reached when no corner is inside. Matches when an edge midpoint or the
                    // centre lies inside the area, and then scores the fully clipped rectangle.
                    if (((ptX >= workLeft && ptX <= workRight) && (top >= workTop && top <= workBottom)) ||
                        ((ptX >= workLeft && ptX <= workRight) && (bottom >= workTop && bottom <= workBottom)) ||
                        ((left >= workLeft && left <= workRight) && (ptY >= workTop && ptY <= workBottom)) ||
                        ((right >= workLeft && right <= workRight) && (ptY >= workTop && ptY <= workBottom)) ||
                        ((ptX >= workLeft && ptX <= workRight) && (ptY >= workTop && ptY <= workBottom)))
                    {
                        double actual = (tmpRight - tmpLeft) * (tmpBottom - tmpTop);
                        if (actual > area)
                        {
                            area = actual;
                            index = i;
                        }
                    }
                }
            }


            // When no screen scored any overlap, index is still 0 and the first screen is
            // returned.
            return screens[index];
        }

        /// <summary>
        /// Callback for EnumDisplayMonitors, called once per monitor. Returning false stops the
        /// enumeration, so a failed GetMonitorInfo ends the walk early.
        /// </summary>
        private bool MonitorEnum(IntPtr hMonitor, IntPtr hdcMonitor, ref System.Windows.Rect lprcMonitor, IntPtr dwData)
        {
            MonitorInfo mi = new MonitorInfo();
            mi.size = (uint)Marshal.SizeOf(mi);
            bool success = GetMonitorInfo(hMonitor, ref mi);
            if (success)
            {
                monitorList.Add(mi);
            }
            return success;
        }

        private delegate bool MonitorEnumDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref System.Windows.Rect lprcMonitor, IntPtr dwData);
        /// <summary>
        /// Reused buffer. GetAllMonitors clears and refills it and returns this same instance, so a
        /// list returned earlier changes on the next call.
        /// </summary>
        private readonly List<MonitorInfo> monitorList = new List<MonitorInfo>();
        [DllImport("user32.dll")]
        private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumDelegate lpfnEnum, IntPtr dwData);
        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hmon, ref MonitorInfo mi);
        /// <summary>
        /// Overload taking MONITORINFO, used only in the fallback branch of WmGetMinMaxInfo.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);
        /// <summary>
        /// Four ints in left, top, right, bottom order, matching the native RECT layout inside
        /// MonitorInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MonitorInfoRect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// The enumeration runs synchronously, so the list is complete when EnumDisplayMonitors
        /// returns.
        /// </summary>
        private List<MonitorInfo> GetAllMonitors()
        {
            monitorList.Clear();
            // This "getter" uses EnumDisplayMonitors to return a list of MonitorInfo structs for each attached display.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new MonitorEnumDelegate(MonitorEnum), IntPtr.Zero);
            return monitorList;
        }

        /// <summary>
        /// Reads MINMAXINFO from lParam, finds the screen from GetScreen, matches it to the
        /// enumerated monitor with identical bounds, derives the maximized position and size from
        /// that monitor's work area, and writes the structure back.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            //Reference:
            //http://msdn.microsoft.com/en-us/library/windows/desktop/ms632625.aspx
            //http://msdn.microsoft.com/en-us/library/windows/desktop/dd145072.aspx

            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            System.Windows.Forms.Screen screen = this.GetScreen();
            List<MonitorInfo> monitorList = GetAllMonitors();
            // Stays -1 when no enumerated monitor has the screen's exact bounds, which sends
            // control to the fallback branch.
            int screenIndex = -1;
            for (int i = 0; i < monitorList.Count; i++)
            {
                if (monitorList[i].monitor.left == screen.Bounds.Left)
                {
                    if (monitorList[i].monitor.right == screen.Bounds.Right)
                    {
                        if (monitorList[i].monitor.top == screen.Bounds.Top)
                        {
                            if (monitorList[i].monitor.bottom == screen.Bounds.Bottom)
                            {
                                screenIndex = i;
                                break;
                            }
                        }
                    }
                }
            }
            int maxLeft = 0;
            int maxTop = 0;
            int maxWidth = 0;
            int maxHeight = 0;
            int workAreaWidth = 0;
            int workAreaHeight = 0;

            if (-1 != screenIndex)
            {
                // ptMaxPosition is relative to the monitor's top-left corner, so the work area
                // origin is reduced by the nearest monitor's origin. A monitor at x=1920 with a
                // 40-pixel taskbar on top gives maxLeft 0 and maxTop 40.
                MonitorInfoRect workArea = monitorList[screenIndex].work;
                IntPtr monitorHandle = MonitorFromWindow(hwnd, (int)DPTopologyApp.MF_FLAGS.MONITOR_DEFAULTTONEAREST);
                if (monitorHandle != IntPtr.Zero)
                {
                     MonitorInfo monitorInfo = new MonitorInfo();
                     monitorInfo.size = (uint)Marshal.SizeOf(monitorInfo);
                     bool success = GetMonitorInfo(monitorHandle, ref monitorInfo);
                     // If GetMonitorInfo fails, maxLeft and maxTop stay 0.
                     if (success)
                     {
                         maxLeft = workArea.left - monitorInfo.monitor.left;
                         maxTop = workArea.top - monitorInfo.monitor.top;
                     }
                }
				else
				{
					// Without a monitor handle, the absolute work area coordinates are used as the
					// offset.
					maxLeft = workArea.left;
					maxTop = workArea.top;
				}
                maxWidth = Math.Abs(workArea.right - workArea.left);
                maxHeight = Math.Abs(workArea.bottom - workArea.top);
                workAreaWidth = Math.Abs(workArea.right - workArea.left);
                workAreaHeight = Math.Abs(workArea.bottom - workArea.top);
            }
            else
            {
                // Fallback when no enumerated monitor matched: uses the monitor nearest the window
                // directly. If that handle is also zero, every value stays 0.
                IntPtr monitor = MonitorFromWindow(hwnd, (int)DPTopologyApp.MF_FLAGS.MONITOR_DEFAULTTONEAREST);
                if (IntPtr.Zero != monitor)
                {
                    MONITORINFO monitorInfo = new MONITORINFO();
                    GetMonitorInfo(monitor, monitorInfo);
                    WindowCoordinates workArea = monitorInfo.rcWork;
                    WindowCoordinates monitorArea = monitorInfo.rcMonitor;
                    maxLeft = Math.Abs(workArea.Left - monitorArea.Left);
                    maxTop = Math.Abs(workArea.Top - monitorArea.Top);
                    maxWidth = Math.Abs(workArea.Right - workArea.Left);
                    maxHeight = Math.Abs(workArea.Bottom - workArea.Top);
                    workAreaWidth = workArea.Width;
                    workAreaHeight = workArea.Height;
                }
            }
            SetMinMaxSize(ref mmi, hwnd, maxLeft, maxTop, maxWidth, maxHeight, workAreaWidth, workAreaHeight);

            // Copies the edited structure back into the buffer the system passed, so the changes
            // take effect once the message returns.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        //Restrict panel width to max height and height to max width
        private void SetMinMaxSize(ref MINMAXINFO mmi, IntPtr hwnd, int maxLeft, int maxTop, int maxWidth, int maxHeight, int workAreaWidth, int workAreaHeight)
        {
            // Minimum track size is the registry minimum scaled to pixels and capped by the work
            // area, with width and height swapped for a portrait work area. For example, a
            // 1366x728 work area with minimums 1024x768 gives 1024x728, and a 768x1304 work area
            // gives 768x1024.
            mmi.ptMaxPosition.X = maxLeft;
            mmi.ptMaxPosition.Y = maxTop;
            mmi.ptMaxSize.X = maxWidth;
            mmi.ptMaxSize.Y = maxHeight;
            double setMinWidth = setMinWidthFromRegistry * dpiX;
            double setMinHeight = setMinHeightFromRegistry * dpiY;
            if (workAreaHeight < workAreaWidth)
            {
                mmi.ptMinTrackSize.X = (int)((setMinWidth < workAreaWidth) ? setMinWidth : workAreaWidth);
                mmi.ptMinTrackSize.Y = (int)((setMinHeight < workAreaHeight) ? setMinHeight : workAreaHeight);
            }
            else
            {
                mmi.ptMinTrackSize.X = (int)((setMinHeight < workAreaWidth) ? setMinHeight : workAreaWidth);
                mmi.ptMinTrackSize.Y = (int)((setMinWidth < workAreaHeight) ? setMinWidth : workAreaHeight);
            }
            if (workAreaHeight < workAreaWidth)
            {
                // ActualWidth and ActualHeight are WPF units here and are compared with the
                // unscaled minimums, using the same orientation swap as above.
                if (ActualWidth < setMinWidthFromRegistry || ActualHeight < setMinHeightFromRegistry)
                {
                    mmi.ptMaxSize.Y = workAreaHeight;
                    mmi.ptMaxSize.X = workAreaWidth;
                }
            }
            else
            {
                if (ActualWidth < setMinHeightFromRegistry || ActualHeight < setMinWidthFromRegistry)
                {
                    mmi.ptMaxSize.Y = workAreaHeight;
                    mmi.ptMaxSize.X = workAreaWidth;
                }
            }

            //Fix for TAB on Win8 than maximizing window - Screen UI Single MDI feature (fix will be from OS)
            mmi.ptMaxTrackSize.X = mmi.ptMaxSize.X;
            // Setting the maximum track size equal to the maximum size keeps manual resizing
            // within the work area.
            mmi.ptMaxTrackSize.Y = mmi.ptMaxSize.Y;
            
            // Evaluated on every WM_GETMINMAXINFO, so the layout follows the orientation of the
            // monitor the window is on.
            IsLandscape = mmi.ptMaxSize.Y < mmi.ptMaxSize.X;
            if (IsLandscape)
            {
                LandscapeUI();
            }
            else
            {
                PortraitUI();
            }

        }

        /// <summary>
        /// The hook is added here because the window handle exists only from this point. The saved
        /// placement is then restored, and any failure falls back to a centred window.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                IntPtr handle = (new WindowInteropHelper(this)).Handle;
                HwndSource hwndSource = HwndSource.FromHwnd(handle);
                if (null != hwndSource)
                {
                    hwndSource.AddHook(new HwndSourceHook(WindowProc));
                }
                GfxWindowProperties gfxWindowProperties = this._windowPersistanceObject.GetWindowPlacement();
                WindowProperties wp = this.GetWPFrom(gfxWindowProperties);
				// length must hold the marshaled size of WindowProperties for SetWindowPlacement.
				// flags is cleared.
				wp.length = Marshal.SizeOf(typeof(WindowProperties));
				wp.flags = 0;
				wp.showCmd = wp.showCmd == SwShowminimized ? SwShownormal : wp.showCmd;
                // SetWindowPlacement sends WM_GETMINMAXINFO through the hook, so the hook must be
                // added before this call.
                SetWindowPlacement(handle, ref wp); //invokes WM_GETMINMAXINFO
            }
            catch (Exception)
            {
                // Reached when the placement key or value is missing, or GetWindowPlacement
                // rejects the data. Centres the window at the minimum size, swapped for a portrait
                // work area. A work area of 1366x728 with 1024x768 gives Left 171 and Top -20,
                // which is then clamped to 0.
                double width = setMinWidthFromRegistry;
                double height = setMinHeightFromRegistry;
                double screenWidth = SystemParameters.WorkArea.Width;
                double screenHeight = SystemParameters.WorkArea.Height;
                if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
                {
                    this.Left = (screenWidth - width) / 2;
                    this.Top = (screenHeight - height) / 2;
                    this.Width = width;
                    this.Height = height;
                }
                else
                {
                    this.Left = (screenWidth - height) / 2;
                    this.Top = (screenHeight - width) / 2;
                    this.Width = height;
                    this.Height = width;
                }
                if (this.Top < 0)
                {
                    this.Top = 0;
                }
                if (this.Left < 0)
                {
                    this.Left = 0;
                }
            }

        }

        #region Member Variables
		/// <summary>
		/// Kept alive between GetWPFrom and GetGWPFrom, so the position saved for the orientation
		/// not in use survives until the record is written on close.
		/// </summary>
		private GfxWindowProperties gfxWindowProperties = new GfxWindowProperties();
		private WindowPersistance _windowPersistanceObject = new WindowPersistance();
        /// <summary>
        /// Defaults in WPF units. The constructor may overwrite them, which readonly still allows.
        /// </summary>
        private readonly double setMinHeightFromRegistry = 768;
        private readonly double setMinWidthFromRegistry = 1024;
        /// <summary>
        /// Factors from WPF units to pixels. CallGetDPI updates them before each GetScreen pass.
        /// </summary>
        private double dpiX = 1;
        private double dpiY = 1;
        #endregion

        /// <summary>
        /// Converts the stored record to a placement. normalPosition comes from the landscape or
        /// portrait slot, depending on the current screen's working area.
        /// </summary>
        private WindowProperties GetWPFrom(GfxWindowProperties gwp)
        {
            //Enhanced DPI management system is in use basically no more limitations by max panel width
            System.Drawing.Rectangle CurrentScreenRect = GetScreen().WorkingArea; //get screen of the current window
            /*
            *to check if the current screen panel is landscape or not
            *to adjust the panel to the last closed panel
            */
            if (CurrentScreenRect.Height <= CurrentScreenRect.Width)
            {
                // A square working area counts as landscape.
                IsLandscape = true;
            }
            else
            {
                IsLandscape = false;
            }

            WindowProperties wp = new WindowProperties()
            {
                flags = gwp.flags,
                length = gwp.length,
                maxPosition = gwp.maxPosition,
                minPosition = gwp.minPosition,
                //to adjust the panel to the last closed panel
                normalPosition = IsLandscape ? gwp.landscapePosition : gwp.portraitPosition,
                showCmd = gwp.showCmd,
            };

            // Copies the other orientation's slot into gfxWindowProperties. GetGWPFrom overwrites
            // only the current orientation's slot, so both slots are written back.
            if (IsLandscape)
            {
                gfxWindowProperties.portraitPosition = gwp.portraitPosition;
            }
            else
            {
                gfxWindowProperties.landscapePosition = gwp.landscapePosition;
            }
            return wp;
        }

        /// <summary>
        /// base.OnClosing runs first so that handlers can cancel. The placement is saved only when
        /// the close goes ahead.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (false == e.Cancel)
            {
                WindowProperties wp = new WindowProperties();
                IntPtr handle = (new WindowInteropHelper(this)).Handle;
                GetWindowPlacement(handle, out wp);
                this._windowPersistanceObject.SetWindowPlacement(GetGWPFrom(wp));
            }
        }

        /// <summary>
        /// normalPosition goes to the slot matching IsLandscape, which SetMinMaxSize may have
        /// changed since startup. The other slot keeps the value carried from GetWPFrom.
        /// </summary>
        private GfxWindowProperties GetGWPFrom(WindowProperties wp)
        {
            gfxWindowProperties.flags = wp.flags;
            gfxWindowProperties.length = wp.length;
            gfxWindowProperties.maxPosition = wp.maxPosition;
            gfxWindowProperties.minPosition = wp.minPosition;
            gfxWindowProperties.showCmd = wp.showCmd;
            /*
            *to check if the current screen panel is landscape or not
            *to adjust the panel to the last closed panel
            */
            if (IsLandscape)
            {
                gfxWindowProperties.landscapePosition = wp.normalPosition;
            }
            else
            {
                gfxWindowProperties.portraitPosition = wp.normalPosition;
            }
            return gfxWindowProperties;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WindowProperties lpwndpl);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WindowProperties lpwndpl);


        /// <summary>
        /// A WPF element can have only one logical parent, so PortSelectionContent is removed from
        /// the portrait grid before it is added here. The Contains checks make repeated calls
        /// harmless.
        /// </summary>
        private void LandscapeUI()
        {
            contentGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            contentGrid.RowDefinitions[0].Height = new GridLength(0);

            if (PortSelectionGrid_Portrait.Children.Contains(PortSelectionContent))
                PortSelectionGrid_Portrait.Children.Remove(PortSelectionContent);

            if (!(PortSelectionGrid.Children.Contains(PortSelectionContent)))
            {
                PortSelectionGrid.Children.Add(PortSelectionContent);
                Grid.SetColumn(PortSelectionContent, 1);
                Grid.SetRow(PortSelectionContent, 0);
            }
            tbDPTopologySelectionSubTitle.HorizontalAlignment = HorizontalAlignment.Center;
        }

        /// <summary>
        /// Mirror of LandscapeUI: hides column 0, gives row 0 a 7-star height and moves the port
        /// selection into the portrait grid.
        /// </summary>
        private void PortraitUI()
        {
            contentGrid.ColumnDefinitions[0].Width = new GridLength(0);
            contentGrid.RowDefinitions[0].Height = new GridLength(7, GridUnitType.Star);

            if (PortSelectionGrid.Children.Contains(PortSelectionContent))
                PortSelectionGrid.Children.Remove(PortSelectionContent);

            if (!(PortSelectionGrid_Portrait.Children.Contains(PortSelectionContent)))
            {
                PortSelectionGrid_Portrait.Children.Add(PortSelectionContent);
                Grid.SetColumn(PortSelectionContent, 1);
                Grid.SetRow(PortSelectionContent, 0);
            }
            tbDPTopologySelectionSubTitle.HorizontalAlignment = HorizontalAlignment.Left;
        }

        /// <summary>
        /// Checks the chipset, then replaces the minimum window sizes with registry values when
        /// both are present.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = CDPTopologyApp.GetAppName();
            //checking for chipset
            igfxDHLib._CUI_CHIPSET_INFO chipsetInfo = new igfxDHLib._CUI_CHIPSET_INFO();
            DPTopologyApp.DataHandler.CDPTopologyApp.GetChipsetInfo(ref chipsetInfo);
            //shut down if chipset in invalid
            if (chipsetInfo.Chipset == CHIPSET_FAMILY_ENUM.unknownchipset)
            {
                // An unknown chipset asks the application to shut down.
                Application.Current.Shutdown();
            }
            try
            {
                // Registry.GetValue returns null when the key does not exist, and the default 0
                // when the key exists but the value name is missing.
                object setHeightObject = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Display\igfxcui\appSize",
                    "MinHeight", 0);
                object setWidthObject = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Display\igfxcui\appSize",
                    "MinWidth", 0);
                double setHeight = 0;
                double setWidth = 0;
                if ((setHeightObject != null) && (setWidthObject != null))
                {
                    //const, min height and width.
                    if ((600 > (int)setHeightObject) || (800 > (int)setWidthObject))
                    {
                        //don't let height ever go below 600 and width below 800
                        setHeight = 600;
                        setWidth = 800;
                    }
                    else
                    {
                        //take the values from the registry
                        setHeight = (int)setHeightObject;
                        setWidth = (int)setWidthObject;
                    }
                }
                else
                {
                    //default values should be 768 x 1024
                    setHeight = 768;
                    setWidth = 1024;
                }
                // Both fields are assigned only after both values are computed, so an exception
                // leaves the 1024x768 defaults in place.
                setMinWidthFromRegistry = setWidth;
                setMinHeightFromRegistry = setHeight;
            }
            catch (Exception)
            {
                //ignore the exception take the default registry values
            }
            // Initialises the image resource manager. GetDPTopology later reads display images
            // from the same resource class.
            SetImageSources();
        }
        private void SetImageSources()
        {
            global::Resources.GfxImages.InitResourceManager();
            imgPort.Source = global::Resources.GfxImages.GetImageSource("DP_port");
         }

        #region EM Listener Methods


        /// <summary>
        /// Created in DPTopologyWindowLoaded and released in DPTopologyWindowClosing. It stays null
        /// if creation throws.
        /// </summary>
        private EventManagerCPImpl.EventManagerListener _eventListener = null;

        private void _eventListener_DeviceChangedEvent(igfxEMLib._CUI_EVENTS theEvent,
                                                                 igfxEMLib._DEVICE_STATUS theStatus)
        {
            // Only a pre-resolution-change event with a status other than none triggers a refresh.
            if ((igfxEMLib._CUI_EVENTS.CUI_EVENT_PRERESCHANGE == theEvent) && (theStatus != igfxEMLib._DEVICE_STATUS.DEVICE_STATUS_NONE))
            {
                EMListener_ChangeEvent();
            }
        }
        private void _eventListener_DisplayChangedEvent()
        {
        }


        /// <summary>
        /// Attaches RefreshUI to the timer and starts it with a zero interval, so the rebuild runs
        /// on a later dispatcher pass.
        /// </summary>
        private void EMListener_ChangeEvent()
        {

            DPTopologyRefreshTimer.Tick += new EventHandler(RefreshUI);
            DPTopologyRefreshTimer.Interval = new System.TimeSpan(0, 0, 0);
            DPTopologyRefreshTimer.Start();
        }
        #endregion
        /// <summary>
        /// Reloads the port topologies from the driver. No ports asks the application to shut down.
        /// A selectedPort of 0 means no choice yet, so port1 is checked, which runs port_Checked.
        /// </summary>
        private void Init()
        {
            //Get the Topology
            CDPTopologyApp.GetDPTopology(ref m_dpTopology.topologyData.totalPorts, m_dpTopology.topologyData.topologyList);
            //shut down if there are 0 DP ports
            if (0 == m_dpTopology.topologyData.totalPorts)
            {
                Application.Current.Shutdown();
            }
            //Update and set the DP port selection
            if (0 == m_dpTopology.topologyData.selectedPort)
                port1.IsChecked = true;
        }

        /// <summary>
        /// Compares the selected port's stream count with the number of active displays. More
        /// streams than active displays shows a warning. An equal count sends the matching leaves
        /// to the driver. Fewer streams than active displays does nothing.
        /// </summary>
        internal void ApplyChanges()
        {
            //Negative Scenario when the selected topology can not be supported with the number of active displays
            if (m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported > m_dpTopology.activeDisplays.Count)
            {
                string message = GetDpTopologySelectionSubTitleString();
                GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterScreen, message, CDPTopologyApp.GetAppName(), GfxMessageBoxImage.Warning, GfxMessageBoxButton.OK, new List<string>() { Utils.LoadResource("OK") }, false, 0, String.Empty);
            }
            else if (m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported == m_dpTopology.activeDisplays.Count)
            {//Positive Scenario when the selected topology is supported with the number of active displays
                // Stored one-based.
                m_dpTopology.topologyData.selectedPort = selectedPortIndex + 1;
                List<DPTopologyApp.DataHandler.DPLeafDevice> leaves = new List<DPTopologyApp.DataHandler.DPLeafDevice>();
                for (int j = 0; j < m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported; j++)
                    for (int i = 0; i < m_dpTopology.topologyData.topologyList[selectedPortIndex].leaves.Count; i++)
                    {
                        // Base64 strings compare the RAD address bytes, so equal length and equal
                        // content mean a match.
                        if (System.Convert.ToBase64String(m_dpTopology.activeDisplays[j].RADAddress) ==
                            System.Convert.ToBase64String(m_dpTopology.topologyData.topologyList[selectedPortIndex].leaves[i].rad.ucAddress))
                        {
                            // Stops adding once the list holds as many leaves as the port supports
                            // streams.
                            if (leaves.Count == m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported)
                            {
                                break;
                            }
                            leaves.Add(m_dpTopology.topologyData.topologyList[selectedPortIndex].leaves[i]);
                        }
                    }
                //Update the Topology
                CDPTopologyApp.SetDPTopology(m_dpTopology.topologyData.topologyList[selectedPortIndex].PortType, leaves);
                leaves.Clear();
                applyButton.IsEnabled = false;
                UpdateDPTopologyStatus();
            }
        }
        /// <summary>
        /// Also called from WindowProc after resume from suspend.
        /// </summary>
        public void UpdateDPTopologyStatus()
        {
            Init();
            UpdateDPTopology();
        }

        /// <summary>
        /// Shows one radio button per port up to four, hiding any whose label resource is empty,
        /// then rebuilds the tree for the selected port and refreshes the subtitle. A single port
        /// is selected automatically.
        /// </summary>
        private void UpdateDPTopology()
        {
            if (0 == m_dpTopology.topologyData.totalPorts)
            {
                Application.Current.Shutdown();
            }
            if (1 == m_dpTopology.topologyData.totalPorts)
            {
                m_dpTopology.topologyData.selectedPort = 1;
                port1.IsChecked = true;
            }

            tbDPPortSelectionSubTitle.Text = Utils.LoadResource("WizardDPPortSelectionSubTitle");
            if (tbDPPortSelectionSubTitle.Text.Equals(""))
                tbDPPortSelectionSubTitle.Visibility = Visibility.Hidden;

            //Get the Topology 
            port1.Visibility = System.Windows.Visibility.Hidden;
            port2.Visibility = System.Windows.Visibility.Hidden;
            port3.Visibility = System.Windows.Visibility.Hidden;
            port4.Visibility = System.Windows.Visibility.Hidden; 

            if (1 <= m_dpTopology.topologyData.totalPorts)
            {
                port1.Visibility = System.Windows.Visibility.Visible;
                port1.Content = Utils.LoadResource("WizardDPPortSelectionPort1");
                if (port1.Content.Equals(""))
                    port1.Visibility = System.Windows.Visibility.Hidden;
            }
            if (2 <= m_dpTopology.topologyData.totalPorts)
            {
                port2.Visibility = System.Windows.Visibility.Visible;
                port2.Content = Utils.LoadResource("WizardDPPortSelectionPort2");
                if (port2.Content.Equals(""))
                    port2.Visibility = System.Windows.Visibility.Hidden;
            }
            if (3 <= m_dpTopology.topologyData.totalPorts)
            {
                port3.Visibility = System.Windows.Visibility.Visible;
                port3.Content = Utils.LoadResource("WizardDPPortSelectionPort3");
                if (port3.Content.Equals(""))
                    port3.Visibility = System.Windows.Visibility.Hidden;
            }
            if (4 <= m_dpTopology.topologyData.totalPorts)
            {
                port4.Visibility = System.Windows.Visibility.Visible;
                port4.Content = Utils.LoadResource("WizardDPPortSelectionPort4");
                if (port4.Content.Equals(""))
                    port4.Visibility = System.Windows.Visibility.Hidden;
            }

            // Display selections start empty after each rebuild.
            m_dpTopology.activeDisplays.Clear();
            //Update the DP Port Selection SubTitle
            GetDPTopology();
            // A selectedPort of 0 leaves selectedPortIndex as it was.
            if (m_dpTopology.topologyData.selectedPort != 0)
            {
                selectedPortIndex = m_dpTopology.topologyData.selectedPort - 1;
            }
            tbDPTopologySelectionSubTitle.Text = GetDpTopologySelectionSubTitleString();
            if (tbDPTopologySelectionSubTitle.Text.Equals(""))
                tbDPTopologySelectionSubTitle.Visibility = Visibility.Hidden;

            // Binds the tree only once. Later rebuilds change the same collection.
            if (null == sampleTreeView.ItemsSource)
            {
                sampleTreeView.ItemsSource = Nodes;
            }
        }

        /// <summary>
        /// Returns null for stream counts other than 2 or 3.
        /// </summary>
        private string GetDpTopologySelectionSubTitleString()
        {
            string sSubTitle = null;
            if (MAXACTIVEDISPLAYS_2 == m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported)
            {
                sSubTitle = Utils.LoadResource("WizardDPTopologySelectionSubTitleTwoDisplays");
            }
            else if (MAXACTIVEDISPLAYS_3 == m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported)
            {
                sSubTitle = Utils.LoadResource("WizardDPTopologySelectionSubTitleThreeDisplays");
            }
            return sSubTitle;
        }

        /// <summary>
        /// Handles port switches. If Apply is enabled, the user is asked whether to drop the
        /// pending choice. Answering no re-checks the previous port, and the flag makes the Checked
        /// event raised by that ignored. Otherwise the newly checked port becomes the selection,
        /// and its tree is rebuilt.
        /// </summary>
        private void port_Checked(object sender, RoutedEventArgs e) 
        { 
            bool bCurrentPortChecked = false; 
            if (false == bPortCheckedEventHandled) 
            { 
                if (true == applyButton.IsEnabled) 
                { 
                    GfxMessageBoxResult result; 
                    string message = Utils.LoadResource("WizardDPTopologyPortSwitch");
                    string detail = Utils.LoadResource("ApplyButtonRevertMessage");				
                    result = GfxMessageBoxControl.ShowDialogMe(this, WindowStartupLocation.CenterScreen, 
                        message, DPTopologyApp.DataHandler.CDPTopologyApp.GetAppName(), GfxMessageBoxImage.Question, GfxMessageBoxButton.YESNO, 
                        new List<string>() { Utils.LoadResource("Yes"),Utils.LoadResource("No") }, false, 0, detail); 
                    if (GfxMessageBoxResult.YES == result) 
                    { 
                        bCurrentPortChecked = true; 
                    } 
                    else 
                    { 
                        if (true == applyButton.IsEnabled) 
                        { 
                            bPortCheckedEventHandled = true; 
                            // Maps the zero-based index back to its radio button.
                            switch (selectedPortIndex) 
                            { 
                                case 0: port1.IsChecked = true; 
                                    break; 
                                case 1: port2.IsChecked = true; 
                                    break; 
                                case 2: port3.IsChecked = true; 
                                    break; 
                                case 3: port4.IsChecked = true; 
                                    break; 
                            } 
                            
                        } 
                    } 

                } 
                else 
                { 
                    bCurrentPortChecked = true; 
                } 
                if (true == bCurrentPortChecked) 
                { 
                    // Display selections made on the old port do not carry over.
                    m_dpTopology.activeDisplays.Clear(); 
                    if (true == port1.IsChecked) 
                    { 
                        m_dpTopology.topologyData.selectedPort = 1; 
                        selectedPortIndex = 0; 
                    } 
                    else if (true == port2.IsChecked) 
                    { 
                        m_dpTopology.topologyData.selectedPort = 2; 
                        selectedPortIndex = 1; 
                    } 
                    else if (true == port3.IsChecked) 
                    { 
                        m_dpTopology.topologyData.selectedPort = 3; 
                        selectedPortIndex = 2; 
                    } 
                    else if (true == port4.IsChecked) 
                    { 
                        m_dpTopology.topologyData.selectedPort = 4; 
                        selectedPortIndex = 3; 
                    } 
                    GetDPTopology(); 
                    // The subtitle is refreshed only while visible. A subtitle hidden for an empty
                    // resource stays hidden.
                    if (tbDPTopologySelectionSubTitle.Visibility == Visibility.Visible) 
                        tbDPTopologySelectionSubTitle.Text = GetDpTopologySelectionSubTitleString(); 
                    applyButton.IsEnabled = false; 
                } 
            } 
            else 
            { 
                bPortCheckedEventHandled = false; 
            } 

        } 
        /// <summary>
        /// Identifies the clicked button by comparing its Tag with localized resource strings, so
        /// each branch matches only when the Tag holds exactly that string.
        /// </summary>
        private void appBar_AppButtonClick(object sender, RoutedEventArgs e)
        {
            MetroIntelGenericUIFramework.UserControls.AppBarButton appBarButton = e.OriginalSource as MetroIntelGenericUIFramework.UserControls.AppBarButton; 
            if (null != appBarButton) 
            { 
                if (appBarButton.Tag.Equals(Utils.LoadResource("Apply"))) 
                { 
                    ApplyChanges(); 
                } 
                if (appBarButton.Tag.Equals(Utils.LoadResource("ZoomIn"))) 
                {
                    // Each zoom-in step adds 30 units to both dimensions.
                    treeViewGroupBox.Height = treeViewGroupBox.ActualHeight + 30;
                    treeViewGroupBox.Width = treeViewGroupBox.ActualWidth + 30;
                    UpdateZoomButtonsStatus();
                }
                if (appBarButton.Tag.Equals(Utils.LoadResource("ZoomOut")))
                {
                    // Shrinks by 30 units but never below the baseline. A box of 515 with a 500
                    // baseline becomes 500.
                    if ((Math.Round(treeViewGroupBox.ActualHeight - treeGrpBoxHeight) > 0) && (Math.Round(treeViewGroupBox.ActualWidth - treeGrpBoxWidth) > 0))
                    {
                        treeViewGroupBox.Height = ((treeViewGroupBox.ActualHeight - 30) > treeGrpBoxHeight) ? treeViewGroupBox.ActualHeight - 30 : treeGrpBoxHeight;
                        treeViewGroupBox.Width = ((treeViewGroupBox.ActualWidth - 30) > treeGrpBoxWidth) ? treeViewGroupBox.ActualWidth - 30 : treeGrpBoxWidth;
                    }
                    UpdateZoomButtonsStatus();
                }
                if (appBarButton.Tag.Equals(Utils.LoadResource("WizardDPTopologyDisplayNames"))) 
                { 
                    // Display names are fetched on the UI thread. The bar advances through
                    // Background-priority Invoke calls made in UpdateLeafNodes.
                    progressBar.Visibility = Visibility.Visible; 
                    GetDisplayNames(); 
                    progressBar.Visibility = Visibility.Hidden; 
                } 
            }
        }

        /*===============
         * UpdateZoomButtonsStatus
         * disable ZoomOut button and adjust ZoomOut action to never go below original measurements
         * ============== */
        private void UpdateZoomButtonsStatus()
        {
            // Enabled only when both the set Height and Width, rounded, exceed the baseline.
            // ActualHeight is not used here.
            if ((Math.Round(treeViewGroupBox.Height - treeGrpBoxHeight) > 0) && (Math.Round(treeViewGroupBox.Width - treeGrpBoxWidth) > 0))
            { zoomOutButton.IsEnabled = true; }
            else
            { zoomOutButton.IsEnabled = false; }
        }

        /*===============
         * treeViewGroupBox_Scroll
         * occurs if scrollbar of scroll viewer is moved
         * ============== */
        private void treeViewGroupBox_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {//left for auto-scroll functionality.
        }

        /// <summary>
        /// Clicking a group box toggles each direct child whose type is exactly ToggleButton, so
        /// subclasses are skipped, and runs DisplayClicked for each one.
        /// </summary>
        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender!=null)
             {
                 GroupBox groupBox =  sender as GroupBox; 
                 if (null != groupBox)
                 {
                     StackPanel root = groupBox.Content as StackPanel; 
                       if (null != root) 
                     {
                        foreach (Object childControl in root.Children)
                        {
                            if (childControl.GetType() == typeof(System.Windows.Controls.Primitives.ToggleButton))
                            {
                                System.Windows.Controls.Primitives.ToggleButton toggleButton = (System.Windows.Controls.Primitives.ToggleButton)childControl;
                                toggleButton.IsChecked = !toggleButton.IsChecked;
                                DisplayClicked(childControl);
                            }
                        }
                      }
                    }
                 }
        }

        private void displayNames_Click(object sender, RoutedEventArgs e)
        {
            this.GetDisplayNames();
        }

        /// <summary>
        /// Asks the driver for the name of every leaf on the selected port, then copies the names
        /// into the tree starting from its first root item. Any exception, including an empty tree,
        /// ends the method before the button is disabled.
        /// </summary>
        private void GetDisplayNames()
        {
            try 
            {
            int totalLeaves = m_dpTopology.topologyData.topologyList[selectedPortIndex].leaves.Count;
            progressBar.Minimum = 0;
            progressBar.Maximum = totalLeaves;
            progressBar.Value = 0;
            for (int i = 0; i < totalLeaves; i++)
            {
                CDPTopologyApp.GetDisplayNames(m_dpTopology.topologyData.topologyList[selectedPortIndex].PortType,
                                               m_dpTopology.topologyData.topologyList[selectedPortIndex].leaves[i]);                
            }

            //For updating UI:
            UpdateLeafNodes((CNode)sampleTreeView.Items[0]);        
            getDisplayNamesButton.IsEnabled = false;
            }
            catch(Exception){}
        }

        /// <summary>
        /// Rebuilds Nodes for the selected port. Each branch becomes a bridge node placed under its
        /// parentIndex, and each leaf becomes a display node. A leaf with an internal bridge takes
        /// the place of the bridge it hangs from.
        /// </summary>
        private void GetDPTopology()
        {
            //reinit the Node structure
            if (null == Nodes)
            {
                Nodes = new ObservableCollection<CNode>();
            }
            else
            {
                Nodes.Clear();
            }
            if (null != m_dpTopology.topologyData.topologyList[selectedPortIndex])
            {
                DPTopology portTopology = m_dpTopology.topologyData.topologyList[selectedPortIndex];
                //to maintain the branches in the DP topology
                for (int iLoop = 0; iLoop < portTopology.branches.Count; iLoop++)
                {
                    CBridgeNode bridgeNode = new CBridgeNode()
                    {
                        isBridge = true,
                        index = iLoop,
                        bridgeNumber = (int)portTopology.branches[iLoop].parentIndex,
                        RADLinkCount = portTopology.branches[iLoop].rad.ucTotalLinkCount,
                        isLooped = portTopology.branches[iLoop].bLooped == true ? Visibility.Visible : Visibility.Collapsed
                    };
                    // The RAD address is copied into a new array, so the node does not share the
                    // topology's buffer.
                    bridgeNode.RADAddress = new byte[portTopology.branches[iLoop].rad.ucAddress.Length];
                    portTopology.branches[iLoop].rad.ucAddress.CopyTo(bridgeNode.RADAddress, 0);
                    AddNode(Nodes, bridgeNode, portTopology.branches[iLoop].parentIndex);
                }
                //to add the final visible node i.e. monitor name (end devices or leaves)
                for (int i = 0; i < portTopology.leaves.Count; i++)
                {
                    CDisplayNode displayNode = new CDisplayNode()
                    {
                        index = i,
                        bridgeNumber = (int)portTopology.leaves[i].parentIndex,
                        bDisplayActive = portTopology.leaves[i].bOSAwareDisplay,
                        RADLinkCount = portTopology.leaves[i].rad.ucTotalLinkCount,
                        bInternalBridge = portTopology.leaves[i].bHasInternalBridge,
                        isBridge = false,
                        IsOSAware = portTopology.leaves[i].bOSAwareDisplay,
                        name = portTopology.leaves[i].strName,
                    };
                    displayNode.DisplayImageType = global::Resources.GfxImages.GetImageSource("Digital_Flat_Panel");
                    displayNode.RADAddress = new byte[portTopology.leaves[i].rad.ucAddress.Length];
                    portTopology.leaves[i].rad.ucAddress.CopyTo(displayNode.RADAddress, 0);
                    //Set the Parent Index                    
                    uint parentIndex = portTopology.leaves[i].parentIndex;
                    if (displayNode.bInternalBridge)
                    {
                        //search for the bridge with the parentIndex as its index value and remove that bridge
                        CBridgeNode bridgeNode = RemoveBridgeAt(Nodes, parentIndex);
                        if (bridgeNode != null)
                        {
                            displayNode.ChildSections = bridgeNode.ChildSections;
                            parentIndex = (uint)bridgeNode.bridgeNumber;
                            displayNode.isLooped = bridgeNode.isLooped;
                        }

                    }
                    AddNode(Nodes, displayNode, parentIndex);
                }
                // Get names is enabled only when the first leaf has no name yet.
                if (0 != portTopology.leaves.Count)
                {
                    //To set the Get Name Button state
                    if (((null == portTopology.leaves[0].strName) || (portTopology.leaves[0].strName.Equals(""))))
                        getDisplayNamesButton.IsEnabled = true;
                    else
                        getDisplayNamesButton.IsEnabled = false;
                    
                }
                //enable the tree view only when more displays are connected than streams are supported.
                sampleTreeView.IsEnabled = m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported < portTopology.leaves.Count;
                sampleTreeView.Background = System.Windows.Media.Brushes.White;
            }
        }

        //Recursive search and removal of a bridge node
        private CBridgeNode RemoveBridgeAt(ObservableCollection<CNode> root, uint index)
        {
            CBridgeNode returnValue = null;
            if (null != root)
            {
                foreach (CNode item in root)
                {
                    if ((item is CBridgeNode) && (item.index == index))
                    {
                        returnValue = (CBridgeNode)item;
                        root.Remove(item);
                        break;
                    }
                    returnValue = RemoveBridgeAt(item.ChildSections, index);
                    break;
                }
            }
            return returnValue;
        }

        //Recursive add method
        private void AddNode(ObservableCollection<CNode> root, CNode newNode, uint parentIndex)
        {
            if (root != null)
            {
                if (root.Count == 0)
                {
                    root.Add(newNode);
                }
                else if (root[0].index == parentIndex)
                {
                    root[0].ChildSections.Add(newNode);
                }
                else
                {
                    AddNode(root[0].ChildSections, newNode, parentIndex);
                }
            }
        }

        //Copy the display names of the leaves into the display nodes.
        private void UpdateLeafNodes(CNode root)
        {
            // Depth-first walk. Each display node records itself as the selected leaf, copies its
            // leaf's name and advances the progress bar.
            if (null == root)
                return;

            if (root is CDisplayNode)
            {
                m_dpTopology.topologyData.topologyList[selectedPortIndex].SelectedLeaf = ((CDisplayNode)root).index;
                m_dpTopology.topologyData.selectedPort = selectedPortIndex + 1;
                ((CDisplayNode)root).name = String.Copy(m_dpTopology.topologyData.topologyList[selectedPortIndex].leaves[((CDisplayNode)root).index].strName);

                progressBarDelegate del = new progressBarDelegate(updateProgressBar);
                // Invoke on the UI thread at Background priority waits until the increment has
                // run. Queued work of higher priority, such as rendering, can be processed first.
                Dispatcher.Invoke(DispatcherPriority.Background, del);
            }

            foreach (CNode childNode in root.ChildSections)
            {
                UpdateLeafNodes(childNode);
            }
        }

        private void updateProgressBar()
        {
            progressBar.Value += 1;
        }



        private delegate void progressBarDelegate();

        private void displayState_Click(object sender, RoutedEventArgs e)
        {
            DisplayClicked(sender);
        }

        /// <summary>
        /// Takes the group box size set in XAML as the zoom baseline and sizes the scroll viewer to
        /// its grid row and column.
        /// </summary>
        private void InitTreeViewer()
        {
            //Store original measurements for future reference
            //constrain zoomOut to never shrink below these values
            treeGrpBoxHeight = treeViewGroupBox.Height;
            scrollViewer.Height = scrollRow.ActualHeight;
            treeGrpBoxWidth = treeViewGroupBox.Width;
            scrollViewer.Width = scrollColumn.ActualWidth;

        }

        /// <summary>
        /// Applies right-to-left layout for Arabic and Hebrew cultures, connects the event
        /// listener, creates the buttons and data once, then loads the topology. Init can check
        /// port1 and run port_Checked, which reads applyButton, so the buttons must exist before
        /// Init.
        /// </summary>
        private void DPTopologyWindowLoaded(object sender, RoutedEventArgs e)
        {
            /* RTL support */
            if (Thread.CurrentThread.CurrentUICulture.Name == "ar-SA" || Thread.CurrentThread.CurrentUICulture.Name == "he-IL")
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                this.contentGrid.FlowDirection = FlowDirection.RightToLeft;
            }
            headergrid.PageTitle = CDPTopologyApp.GetAppName();
            headergrid.AddMenu(null, null, null);

            this.Topmost = false;
            try
            {
                if (null == _eventListener)
                {
                    _eventListener = new EventManagerCPImpl.EventManagerListener();
                    _eventListener.DisplayChangeEvent += new EventManagerCPImpl.EventManagerListener.DisplayChanged(_eventListener_DisplayChangedEvent);
                    _eventListener.DeviceChangedEvent += new EventManagerCPImpl.EventManagerListener.DeviceChanged(_eventListener_DeviceChangedEvent);
                }
            }
            catch (Exception)
            {
                // Without a listener, the window still works but receives no device events.
                // DPTopologyWindowClosing checks for null.
                _eventListener = null;
            }

            //check the first run of this application 
            if (bIsInitialized == false)
            {
                _zoomInButtonImages = new ObservableCollection<System.Windows.Media.ImageSource>
                {
                    global::Resources.GfxImages.GetImageSource("zoom_plus_rest"),
                    global::Resources.GfxImages.GetImageSource("zoom_plus_hover"),
                    global::Resources.GfxImages.GetImageSource("zoom_plus_pressed"),
                    global::Resources.GfxImages.GetImageSource("zoom_plus_disable")
                };
                _zoomOutButtonImages = new ObservableCollection<System.Windows.Media.ImageSource>
                {
                    global::Resources.GfxImages.GetImageSource("zoom_minus_rest"),
                    global::Resources.GfxImages.GetImageSource("zoom_minus_hover"),
                    global::Resources.GfxImages.GetImageSource("zoom_minus_pressed"),
                    global::Resources.GfxImages.GetImageSource("zoom_minus_disable")
                };
                //"Launch" Button
                _GetDisplayNameButtonImages = new ObservableCollection<System.Windows.Media.ImageSource>
                {
                    global::Resources.GfxImages.GetImageSource("launch_rest"),
                    global::Resources.GfxImages.GetImageSource("launch_hover"),
                    global::Resources.GfxImages.GetImageSource("launch_pressed"),
                    global::Resources.GfxImages.GetImageSource("launch_disable")
                };
                applyButton = new MetroIntelGenericUIFramework.UserControls.AppBarButton(Utils.LoadResource("Apply"), MetroIntelGenericUIFramework.UserControls.AppBarButton.AppBarButtonType.Normal);
                appBar.AddButton(applyButton);
                applyButton.IsEnabled = false;
                zoomInButton = new MetroIntelGenericUIFramework.UserControls.AppBarButton(Utils.LoadResource("ZoomIn"), _zoomInButtonImages);
                AutomationProperties.SetAutomationId(zoomInButton, "AppBarButton_ZoomIn");
                appBar.AddButton(zoomInButton);
                zoomOutButton = new MetroIntelGenericUIFramework.UserControls.AppBarButton(Utils.LoadResource("ZoomOut"), _zoomOutButtonImages);
                AutomationProperties.SetAutomationId(zoomOutButton, "AppBarButton_ZoomOut");
                appBar.AddButton(zoomOutButton);
                getDisplayNamesButton = new MetroIntelGenericUIFramework.UserControls.AppBarButton(Utils.LoadResource("WizardDPTopologyDisplayNames"), _GetDisplayNameButtonImages);
                AutomationProperties.SetAutomationId(getDisplayNamesButton, "AppBarButton_GetDisplayNames");
                appBar.AddButton(getDisplayNamesButton);
                
                lblLoopPopup.Content = Utils.LoadResource("LoopConnectionsMessage");
                if (lblLoopPopup.Content.Equals(""))
                {
                    lblLoopPopup.Visibility = System.Windows.Visibility.Hidden;
                    loopPopup.Visibility = System.Windows.Visibility.Hidden;
                }


                // Created once. It must exist before Init reads the topology.
                m_dpTopology = new DPTopologyData();
                bIsInitialized = true;
            }
            Init();
            headergrid.AddMenu(new ObservableCollection<string>(), Utils.LoadResource("DPTopologyViewer"), null);
            InitTreeViewer();
            UpdateDPTopology();
            progressBar.Visibility = Visibility.Hidden;
            // to disable zoomOut button at window load.
            UpdateZoomButtonsStatus();
        }

        private void DisplayClicked(object sender)
        {
            igfxDHLib._CUI_CHIPSET_INFO chipsetInfo = new igfxDHLib._CUI_CHIPSET_INFO();
            DPTopologyApp.DataHandler.CDPTopologyApp.GetChipsetInfo(ref chipsetInfo);
            // When more displays are active than the port supports streams, a warning is shown and
            // the clicked toggle is unchecked. The cast requires sender to be a ToggleButton.
            if (m_dpTopology.topologyData.topologyList[selectedPortIndex].NumberOfStreamsSupported < m_dpTopology.activeDisplays.Count)
            {
                string message = GetDpTopologySelectionSubTitleString();
                GfxMessageBoxControl.ShowDialogMe(this,
                    WindowStartupLocation.CenterScreen,
                    message,
                    DPTopologyApp.DataHandler.CDPTopologyApp.GetAppName(),
                    GfxMessageBoxImage.Warning,
                    GfxMessageBoxButton.OK,
                    new List<string>() { Utils.LoadResource("OK") },
                    false,
                    0, string.Empty);
                ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked = false;
            }
            // Apply is enabled after every click, including one that was just undone.
            applyButton.IsEnabled = true;
        }

        private void GroupBox_MouseMove(object sender, MouseEventArgs e)
        {
            GroupBox groupBox = sender as GroupBox;
            // Hovering enlarges the group box by 1 percent. MouseLeave restores scale 1.
            ScaleTransform scaletransform = new ScaleTransform(1.01,1.01);
            groupBox.RenderTransform = scaletransform;
        }

        private void GroupBox_MouseLeave(object sender, MouseEventArgs e)
        {
            GroupBox groupBox = sender as GroupBox;
            ScaleTransform scaletransform = new ScaleTransform(1, 1);
            groupBox.RenderTransform = scaletransform;
        }

        private void WarningButton_Click(object sender, RoutedEventArgs e)
        {
            loopPopup.IsOpen = true;
            // Each click creates its own timer, which closes the popup after 3 seconds.
            DispatcherTimer timer = new DispatcherTimer();
            // Add function call to Background timer tick event
            timer.Tick += new EventHandler(dispatcherTimer_Tick);
            timer.Interval = new System.TimeSpan(0, 0, 3);
            timer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
           ((DispatcherTimer)sender).Stop();
           loopPopup.IsOpen = false;
        }

        private void RefreshUI(object sender, EventArgs e)
        {
            // Stopped first, so one start gives exactly one refresh.
            DPTopologyRefreshTimer.Stop();
            CDPTopologyApp.GetDPTopology(ref m_dpTopology.topologyData.totalPorts, m_dpTopology.topologyData.topologyList);
            // Pending selections are dropped because the topology was just reloaded.
            applyButton.IsEnabled = false;
            
            if(CDPTopologyApp.bExceptionOccurred)
            {
                Application.Current.Shutdown();
                return;
            }
     
            //update the UI
            UpdateDPTopology();
        }

        /*===============
         * ZoomView
         * changes the zoom factor of the tree view.
         * ============== */
        private void ZoomView(double value)
        {
            // value is a percentage: 100 gives scale 1 and 150 gives 1.5.
            ScaleTransform scaletransform = new ScaleTransform(value / 100, value / 100);
            sampleTreeView.RenderTransform = scaletransform;
        }

        private void DPTopologyWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Releases the event manager connection when one was created.
            if (_eventListener != null)
            { _eventListener.ReleaseEventManager(); }
        }

        private void scrollColumn_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a new size of 800x600 sets the scroll viewer to 720x500 and the group box
            // to 720x475. The baseline is reset too, which drops any zoom.
            scrollViewer.Height = 10*e.NewSize.Height/12;
            scrollViewer.Width = 9*e.NewSize.Width/10;
            treeViewGroupBox.Height = 9.5*e.NewSize.Height/12;
            treeViewGroupBox.Width = 9*e.NewSize.Width/10;
            treeGrpBoxHeight = treeViewGroupBox.Height;
            treeGrpBoxWidth = treeViewGroupBox.Width;
        } 

        /// <summary>
        /// Stores GfxWindowProperties as its raw marshaled bytes in a binary value under the
        /// current user's key.
        /// </summary>
        public class WindowPersistance
        {
            private string _windowPersistKey = @"Software\Intel\Display\igfxcui";
            private string _windowDataKey = "windowDataDPApp";

            public WindowPersistance()
            {
            }

            public GfxWindowProperties GetWindowPlacement()
            {
                int size = Marshal.SizeOf(typeof(GfxWindowProperties));
                byte[] data;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_windowPersistKey, false))
                {
                    // OpenSubKey returns null when the key is missing, so this line throws in that
                    // case. OnSourceInitialized catches the exception and centres the window.
                    data = key.GetValue(_windowDataKey) as byte[];
                }
                // Stored data of any other length, for example from a different struct layout, is
                // rejected.
                if ((null == data) || (data.Length != size))
                {
                    throw new InvalidDataException("The stored window placement is missing or invalid.");
                }
                // The unmanaged buffer is freed in the finally block even if the conversion
                // throws.
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.Copy(data, 0, buffer, size);
                    return (GfxWindowProperties)Marshal.PtrToStructure(buffer, typeof(GfxWindowProperties));
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            public void SetWindowPlacement(GfxWindowProperties windowProperty)
            {
                int size = Marshal.SizeOf(typeof(GfxWindowProperties));
                byte[] data = new byte[size];
                IntPtr buffer = Marshal.AllocHGlobal(size);
                try
                {
                    // fDeleteOld is false because the buffer is new. DestroyStructure then frees
                    // anything the marshaler allocated for the fields before the buffer itself is
                    // freed.
                    Marshal.StructureToPtr(windowProperty, buffer, false);
                    Marshal.Copy(buffer, data, 0, size);
                    Marshal.DestroyStructure(buffer, typeof(GfxWindowProperties));
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
                // CreateSubKey opens the key or creates it when missing, so the first save works.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_windowPersistKey))
                {
                    key.SetValue(_windowDataKey, data, RegistryValueKind.Binary);
                }
            }
        }
      
    }
}
