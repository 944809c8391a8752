using System.Collections.Generic;
using DPTopologyApp.GUI.UserControls;

namespace DPTopologyApp.DataHandler
{
    public class DPTopologyData
    {
        public TopologyData topologyData = new TopologyData();
        /// <summary>
        /// The display nodes switched on in the tree; CDisplayNode.bDisplayActive keeps it in step.
        /// </summary>
        public List<CDisplayNode> activeDisplays = new List<CDisplayNode>();
    }

    public class TopologyData
    {
        public int totalPorts;
        /// <summary>
        /// 1-based; 0 while no port is selected.
        /// </summary>
        public int selectedPort;
        public List<DPTopology> topologyList = new List<DPTopology>();
    }
}
