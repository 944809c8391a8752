using System.Collections.Generic;
using igfxDHLib;

namespace DPTopologyApp.DataHandler
{
    /// <summary>
    /// One DP port: its branch devices and its displays (leaves), in driver order.
    /// </summary>
    public class DPTopology
    {
        public int PortType;
        public int NumberOfStreamsSupported;
        public int SelectedLeaf;
        public List<DPBranchDevice> branches = new List<DPBranchDevice>();
        public List<DPLeafDevice> leaves = new List<DPLeafDevice>();
    }

    /// <summary>
    /// parentIndex is the index in the port's branch list of the branch the device hangs off.
    /// </summary>
    public class DPBranchDevice
    {
        public uint parentIndex;
        public _DP_RAD_ADDRESS rad;
        public bool bLooped;
    }

    /// <summary>
    /// For a display with an internal bridge, parentIndex is that bridge. strName stays empty
    /// until GetDisplayNames reads it.
    /// </summary>
    public class DPLeafDevice
    {
        public uint parentIndex;
        public _DP_RAD_ADDRESS rad;
        public bool bOSAwareDisplay;
        public bool bHasInternalBridge;
        public string strName = "";
    }
}
