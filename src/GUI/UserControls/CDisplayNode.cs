namespace DPTopologyApp.GUI.UserControls
{
    public class CDisplayNode : CNode
    {
        private bool m_bDisplayActive;

        public bool bInternalBridge { get; set; }
        public bool IsOSAware { get; set; }

        /// <summary>
        /// Bound two-way to the node's toggle. MainWindow.m_dpTopology.activeDisplays follows it:
        /// switched on, the node is in the list once; switched off, it is not.
        /// </summary>
        public bool bDisplayActive
        {
            get { return m_bDisplayActive; }
            set
            {
                m_bDisplayActive = value;
                if (!value)
                {
                    MainWindow.m_dpTopology.activeDisplays.Remove(this);
                }
                else if (!MainWindow.m_dpTopology.activeDisplays.Contains(this))
                {
                    MainWindow.m_dpTopology.activeDisplays.Add(this);
                }
                OnPropertyChanged("bDisplayActive");
            }
        }
    }
}
