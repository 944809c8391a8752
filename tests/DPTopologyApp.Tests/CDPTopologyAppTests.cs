/*
 * xUnit tests that run CDPTopologyApp against an XML driver file written to a temporary path for
 * each test and named through DPTOPOLOGY_DRIVER_FILE. The constructor writes the file and Dispose
 * removes both the file and the variable, so every test starts from the same two-port topology.
 * The tests check that the topology is copied in driver order and that setting active displays
 * rewrites osAware. They also check that names are read only on request, and that
 * bExceptionOccurred reports a failure until the next successful call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DPTopologyApp.DataHandler;
using igfxDHLib;
using Xunit;

namespace DPTopologyApp.Tests
{
    /// <summary>
    /// Each test points the driver stand-in at a file of its own. One class, so they don't run at once.
    /// </summary>
    public class CDPTopologyAppTests : IDisposable
    {
        /// <summary>
        /// Port 3 has a root branch at rad "" and a looped branch at rad "1", with displays at "2",
        /// "1 2" and "1 3". The last display has an internal bridge and is not osAware. Port 5 has
        /// a single display at the port itself.
        /// </summary>
        private const string Driver =
            "<Driver chipset='supportedchipset'>" +
            "  <Port type='3' streams='2'>" +
            "    <Branch parent='0' rad='' />" +
            "    <Branch parent='0' rad='1' looped='true' />" +
            "    <Display parent='0' rad='2' osAware='true' name='Left' />" +
            "    <Display parent='1' rad='1 2' osAware='true' name='Middle' />" +
            "    <Display parent='1' rad='1 3' internalBridge='true' name='Right' />" +
            "  </Port>" +
            "  <Port type='5' streams='3'>" +
            "    <Display parent='0' rad='' osAware='true' name='Single' />" +
            "  </Port>" +
            "</Driver>";

        /// <summary>
        /// A new GUID for each test instance, so the files never collide across tests or runs.
        /// </summary>
        private readonly string m_driverFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public CDPTopologyAppTests()
        {
            File.WriteAllText(m_driverFile, Driver);
            // DisplayDriver.FilePath reads this variable on every call, so the new file takes
            // effect at once.
            Environment.SetEnvironmentVariable("DPTOPOLOGY_DRIVER_FILE", m_driverFile);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DPTOPOLOGY_DRIVER_FILE", null);
            File.Delete(m_driverFile);
        }

        /// <summary>
        /// Fails the test when the driver call failed or when totalPorts disagrees with the list
        /// count.
        /// </summary>
        private static List<DPTopology> ReadTopology()
        {
            int totalPorts = 0;
            List<DPTopology> ports = new List<DPTopology>();
            CDPTopologyApp.GetDPTopology(ref totalPorts, ports);
            Assert.False(CDPTopologyApp.bExceptionOccurred);
            Assert.Equal(ports.Count, totalPorts);
            return ports;
        }

        [Fact]
        public void GetDPTopologyReadsPortsAsTheDriverHasThem()
        {
            List<DPTopology> ports = ReadTopology();

            Assert.Equal(new[] { 3, 5 }, ports.Select(p => p.PortType));
            Assert.Equal(new[] { 2, 3 }, ports.Select(p => p.NumberOfStreamsSupported));
            DPTopology port = ports[0];
            // Both branches have parent 0, and the root branch's empty rad gives an empty address.
            Assert.Equal(new uint[] { 0, 0 }, port.branches.Select(b => b.parentIndex));
            Assert.Equal(new[] { false, true }, port.branches.Select(b => b.bLooped));
            Assert.Equal(1, port.branches[1].rad.ucTotalLinkCount);
            Assert.Equal(new byte[] { 1 }, port.branches[1].rad.ucAddress);
            Assert.Empty(port.branches[0].rad.ucAddress);
            Assert.Equal(new uint[] { 0, 1, 1 }, port.leaves.Select(l => l.parentIndex));
            Assert.Equal(2, port.leaves[2].rad.ucTotalLinkCount);
            Assert.Equal(new byte[] { 1, 3 }, port.leaves[2].rad.ucAddress);
            // Only "Right" has no osAware attribute; an absent attribute leaves the field false,
            // and internalBridge works the same way.
            Assert.Equal(new[] { true, true, false }, port.leaves.Select(l => l.bOSAwareDisplay));
            Assert.Equal(new[] { false, false, true }, port.leaves.Select(l => l.bHasInternalBridge));
            // Names stay empty because GetDPTopology does not copy DriverDisplay.Name.
            Assert.All(ports.SelectMany(p => p.leaves), leaf => Assert.Equal("", leaf.strName));
        }

        [Fact]
        public void SetDPTopologyMakesExactlyThoseLeavesActive()
        {
            DPTopology port = ReadTopology()[0];

            // Activating leaves 0 and 2 ("Left" and "Right") rewrites the file, so "Middle" is no
            // longer osAware and "Right" becomes osAware.
            CDPTopologyApp.SetDPTopology(port.PortType, new List<DPLeafDevice>() { port.leaves[0], port.leaves[2] });

            Assert.False(CDPTopologyApp.bExceptionOccurred);
            Assert.Equal(new[] { true, false, true }, ReadTopology()[0].leaves.Select(l => l.bOSAwareDisplay));
        }

        [Fact]
        public void GetDisplayNamesFillsTheLeafName()
        {
            DPTopology port = ReadTopology()[0];

            // The leaf at rad "1 2" is "Middle".
            CDPTopologyApp.GetDisplayNames(port.PortType, port.leaves[1]);

            Assert.False(CDPTopologyApp.bExceptionOccurred);
            Assert.Equal("Middle", port.leaves[1].strName);
        }

        [Fact]
        public void GetChipsetInfoReturnsTheDriversChipset()
        {
            _CUI_CHIPSET_INFO chipsetInfo = new _CUI_CHIPSET_INFO();

            CDPTopologyApp.GetChipsetInfo(ref chipsetInfo);

            Assert.Equal(CHIPSET_FAMILY_ENUM.supportedchipset, chipsetInfo.Chipset);
        }

        [Fact]
        public void AFailedDriverCallIsReportedUntilTheNextGoodOne()
        {
            List<DPTopology> ports = ReadTopology();
            // With the file deleted, the next driver read throws.
            File.Delete(m_driverFile);
            int totalPorts = ports.Count;

            // totalPorts starts at 2 and drops to 0, while ports keeps its 2 entries from the
            // earlier read.
            CDPTopologyApp.GetDPTopology(ref totalPorts, ports);

            Assert.True(CDPTopologyApp.bExceptionOccurred);
            Assert.Equal(0, totalPorts);
            Assert.Equal(2, ports.Count);

            File.WriteAllText(m_driverFile, Driver);
            // The file is back, but address {9} matches no display on port 3, so SetActiveDisplays
            // throws before writing.
            CDPTopologyApp.SetDPTopology(ports[0].PortType, new List<DPLeafDevice>() { new DPLeafDevice() { rad = new _DP_RAD_ADDRESS() { ucAddress = new byte[] { 9 } } } });
            Assert.True(CDPTopologyApp.bExceptionOccurred);
            // A good call after the failure; ReadTopology asserts that the flag is false again.
            ReadTopology();
        }
    }
}
