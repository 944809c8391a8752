/*
 * Runs every DisplayDriver call through CallDriver, which catches any exception and records the
 * outcome in the shared static bExceptionOccurred. Callers check that flag right after a call
 * instead of handling exceptions. GetDPTopology copies the driver's ports, branches and displays
 * into DPTopology objects. SetDPTopology and GetDisplayNames find a display by its port type and
 * its RAD hop bytes. The flag holds only the latest call's result, so a later success clears an
 * earlier failure.
 */
using System;
using System.Collections.Generic;
using DPTopologyApp.Common;
using igfxDHLib;

namespace DPTopologyApp.DataHandler
{
    /// <summary>
    /// The window's way to the driver. Every call sets bExceptionOccurred to whether the driver failed.
    /// </summary>
    public static class CDPTopologyApp
    {
        public static bool bExceptionOccurred = false;

        /// <summary>
        /// On failure the chipset is unknownchipset.
        /// </summary>
        public static void GetChipsetInfo(ref _CUI_CHIPSET_INFO chipsetInfo)
        {
            // Preset to a zero struct, whose Chipset is unknownchipset (0), so a driver call that
            // throws leaves that value.
            _CUI_CHIPSET_INFO driverChipsetInfo = new _CUI_CHIPSET_INFO();
            CallDriver(() => driverChipsetInfo = DisplayDriver.GetChipsetInfo());
            chipsetInfo = driverChipsetInfo;
        }

        /// <summary>
        /// Refills topologyList with one entry a port. On failure totalPorts is 0 and the list is
        /// left as it was.
        /// </summary>
        public static void GetDPTopology(ref int totalPorts, List<DPTopology> topologyList)
        {
            // Filled as a local list, so a throw partway through a port leaves topologyList
            // untouched rather than half filled.
            List<DPTopology> ports = new List<DPTopology>();
            CallDriver(() =>
            {
                foreach (DriverPort driverPort in DisplayDriver.GetDPPorts())
                {
                    DPTopology port = new DPTopology() { PortType = driverPort.PortType, NumberOfStreamsSupported = driverPort.Streams };
                    foreach (DriverBranch branch in driverPort.Branches)
                    {
                        // GetRad turns the rad text "1 3" into ucAddress {1, 3} with a link count
                        // of 2.
                        port.branches.Add(new DPBranchDevice() { parentIndex = branch.ParentIndex, rad = branch.GetRad(), bLooped = branch.Looped });
                    }
                    foreach (DriverDisplay display in driverPort.Displays)
                    {
                        port.leaves.Add(new DPLeafDevice()
                        {
                            parentIndex = display.ParentIndex,
                            rad = display.GetRad(),
                            bOSAwareDisplay = display.OSAware,
                            bHasInternalBridge = display.InternalBridge
                        });
                    }
                    ports.Add(port);
                }
            });
            // Read straight after CallDriver, which has just set the flag for this call.
            if (bExceptionOccurred)
            {
                totalPorts = 0;
                return;
            }
            topologyList.Clear();
            topologyList.AddRange(ports);
            totalPorts = ports.Count;
        }

        /// <summary>
        /// Makes exactly these leaves the port's active displays.
        /// </summary>
        public static void SetDPTopology(int portType, List<DPLeafDevice> leaves)
        {
            // Only the address bytes are passed, and the driver matches each one by exact byte
            // sequence. An unknown address throws before anything is written, and the throw sets
            // the flag.
            CallDriver(() => DisplayDriver.SetActiveDisplays(portType, leaves.ConvertAll(leaf => leaf.rad.ucAddress)));
        }

        public static void GetDisplayNames(int portType, DPLeafDevice leaf)
        {
            // The name is written onto the leaf only when the driver call returns; on a throw,
            // strName keeps its old value.
            CallDriver(() => leaf.strName = DisplayDriver.GetDisplayName(portType, leaf.rad.ucAddress));
        }

        public static string GetAppName()
        {
            return Utils.LoadResource("AppName");
        }

        private static void CallDriver(Action driverCall)
        {
            try
            {
                driverCall();
                // Set after the call, so a throw skips this line and the catch sets the flag to
                // true instead.
                bExceptionOccurred = false;
            }
            catch (Exception)
            {
                bExceptionOccurred = true;
            }
        }
    }
}
