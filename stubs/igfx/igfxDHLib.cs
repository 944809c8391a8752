// Stand-in for the graphics driver's data library igfxDHLib, which can't be had here.
// The driver's state is one XML file that a person can edit by hand: its path comes from the
// environment variable DPTOPOLOGY_DRIVER_FILE, else the sample topology.xml beside the program.
// Every call reads the file, so an edit shows on the next call; setting the active displays
// writes it back. A missing or malformed file, an unknown port or an unknown address throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace igfxDHLib
{
    public enum CHIPSET_FAMILY_ENUM
    {
        unknownchipset = 0,
        supportedchipset
    }

    public struct _CUI_CHIPSET_INFO
    {
        public CHIPSET_FAMILY_ENUM Chipset;
    }

    /// <summary>
    /// Relative address of a device: the port number taken at each hop from the DP port.
    /// </summary>
    public struct _DP_RAD_ADDRESS
    {
        public byte ucTotalLinkCount;
        public byte[] ucAddress;
    }

    [XmlRoot("Driver")]
    public class DriverState
    {
        [XmlAttribute("chipset")]
        public CHIPSET_FAMILY_ENUM Chipset;
        [XmlElement("Port")]
        public List<DriverPort> Ports = new List<DriverPort>();
    }

    public class DriverPort
    {
        [XmlAttribute("type")]
        public int PortType;
        [XmlAttribute("streams")]
        public int Streams;
        [XmlElement("Branch")]
        public List<DriverBranch> Branches = new List<DriverBranch>();
        [XmlElement("Display")]
        public List<DriverDisplay> Displays = new List<DriverDisplay>();
    }

    public class DriverDevice
    {
        /// <summary>
        /// Index in the port's branch list of the branch device this one hangs off.
        /// </summary>
        [XmlAttribute("parent")]
        public uint ParentIndex;
        /// <summary>
        /// The hop port numbers, separated by spaces; empty for a device at the DP port itself.
        /// </summary>
        [XmlAttribute("rad")]
        public string Rad = "";

        public _DP_RAD_ADDRESS GetRad()
        {
            byte[] address = Rad.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(byte.Parse).ToArray();
            return new _DP_RAD_ADDRESS() { ucTotalLinkCount = (byte)address.Length, ucAddress = address };
        }
    }

    public class DriverBranch : DriverDevice
    {
        [XmlAttribute("looped")]
        public bool Looped;
    }

    public class DriverDisplay : DriverDevice
    {
        [XmlAttribute("osAware")]
        public bool OSAware;
        [XmlAttribute("internalBridge")]
        public bool InternalBridge;
        [XmlAttribute("name")]
        public string Name = "";
    }

    public static class DisplayDriver
    {
        private static readonly XmlSerializer m_serializer = new XmlSerializer(typeof(DriverState));

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DPTOPOLOGY_DRIVER_FILE");
                return String.IsNullOrEmpty(path) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "topology.xml") : path;
            }
        }

        public static _CUI_CHIPSET_INFO GetChipsetInfo()
        {
            return new _CUI_CHIPSET_INFO() { Chipset = Load().Chipset };
        }

        /// <summary>
        /// The DP ports in driver order. Display names are read per display with GetDisplayName.
        /// </summary>
        public static List<DriverPort> GetDPPorts()
        {
            return Load().Ports;
        }

        /// <summary>
        /// The displays at the given addresses become the port's OS-aware displays, the others not.
        /// </summary>
        public static void SetActiveDisplays(int portType, List<byte[]> addresses)
        {
            DriverState state = Load();
            DriverPort port = FindPort(state, portType);
            foreach (byte[] address in addresses)
            {
                FindDisplay(port, address);
            }
            foreach (DriverDisplay display in port.Displays)
            {
                display.OSAware = addresses.Any(address => address.SequenceEqual(display.GetRad().ucAddress));
            }
            using (FileStream file = new FileStream(FilePath, FileMode.Create))
            {
                m_serializer.Serialize(file, state);
            }
        }

        public static string GetDisplayName(int portType, byte[] address)
        {
            return FindDisplay(FindPort(Load(), portType), address).Name;
        }

        private static DriverState Load()
        {
            using (FileStream file = File.OpenRead(FilePath))
            {
                return (DriverState)m_serializer.Deserialize(file);
            }
        }

        private static DriverPort FindPort(DriverState state, int portType)
        {
            DriverPort port = state.Ports.Find(p => p.PortType == portType);
            if (null == port)
            {
                throw new ArgumentException("The driver has no DP port of type " + portType + ".");
            }
            return port;
        }

        private static DriverDisplay FindDisplay(DriverPort port, byte[] address)
        {
            DriverDisplay display = port.Displays.Find(d => d.GetRad().ucAddress.SequenceEqual(address));
            if (null == display)
            {
                throw new ArgumentException("No display at RAD " + String.Join(" ", address) + " on DP port " + port.PortType + ".");
            }
            return display;
        }
    }
}
