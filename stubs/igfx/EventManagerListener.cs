// Stand-in for the graphics driver's event listener library EventManagerCPImpl. It watches the
// driver file of the igfxDHLib stand-in: a change of it (a hand edit, as when a display is
// plugged, or a set of active displays) raises DeviceChangedEvent on the thread that created the
// listener. DisplayChangeEvent is never raised by this stand-in.
using System.IO;
using System.Threading;
using igfxDHLib;
using igfxEMLib;

namespace EventManagerCPImpl
{
    public class EventManagerListener
    {
        public delegate void DisplayChanged();
        public delegate void DeviceChanged(_CUI_EVENTS theEvent, _DEVICE_STATUS theStatus);

#pragma warning disable 67
        public event DisplayChanged DisplayChangeEvent;
#pragma warning restore 67
        public event DeviceChanged DeviceChangedEvent;

        private readonly SynchronizationContext m_context;
        private readonly FileSystemWatcher m_watcher;
        private readonly Timer m_quietTimer;

        public EventManagerListener()
        {
            m_context = SynchronizationContext.Current ?? new SynchronizationContext();
            m_quietTimer = new Timer(state => m_context.Post(RaiseDeviceChanged, null));
            string path = Path.GetFullPath(DisplayDriver.FilePath);
            m_watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
            m_watcher.Changed += FileChanged;
            m_watcher.Created += FileChanged;
            m_watcher.Renamed += FileChanged;
            m_watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// One write raises several events, and the file may still be half written: the event is
        /// raised once the file has been quiet for 300 ms.
        /// </summary>
        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            m_quietTimer.Change(300, Timeout.Infinite);
        }

        private void RaiseDeviceChanged(object state)
        {
            if (null != DeviceChangedEvent)
            {
                DeviceChangedEvent(_CUI_EVENTS.CUI_EVENT_PRERESCHANGE, _DEVICE_STATUS.DEVICE_STATUS_ACTIVE);
            }
        }

        public void ReleaseEventManager()
        {
            m_watcher.Dispose();
            m_quietTimer.Dispose();
        }
    }
}
