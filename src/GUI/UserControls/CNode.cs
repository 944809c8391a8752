using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace DPTopologyApp.GUI.UserControls
{
    /// <summary>
    /// A node of the topology tree. index is the device's index in its port's branch or leaf list,
    /// bridgeNumber the index of the branch it hangs off.
    /// </summary>
    public class CNode : INotifyPropertyChanged
    {
        private string m_name;

        public event PropertyChangedEventHandler PropertyChanged;

        public int index { get; set; }
        public int bridgeNumber { get; set; }
        public byte RADLinkCount { get; set; }
        public byte[] RADAddress { get; set; }
        public bool isBridge { get; set; }
        public Visibility isLooped { get; set; } = Visibility.Collapsed;
        public ImageSource DisplayImageType { get; set; }
        public ObservableCollection<CNode> ChildSections { get; set; } = new ObservableCollection<CNode>();

        public string name
        {
            get { return m_name; }
            set
            {
                m_name = value;
                OnPropertyChanged("name");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class CBridgeNode : CNode
    {
    }
}
