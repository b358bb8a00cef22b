// Stand-in for the Managed Wifi API (namespace NativeWifi), which no registry serves: only the
// members that SolviRel calls, reading the current wireless connection through Windows' wlanapi.dll.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    /// <summary>
    /// A client session of the Windows WLAN service; a failing call throws.
    /// </summary>
    public class WlanClient
    {
        // Layouts of WLAN_INTERFACE_INFO_LIST, WLAN_INTERFACE_INFO and WLAN_CONNECTION_ATTRIBUTES.
        private const int InterfaceListHeaderSize = 8;
        private const int InterfaceInfoSize = 532;
        private const int SsidOffset = 520;
        private const int CurrentConnectionOpcode = 7;

        private readonly IntPtr clientHandle;

        public WlanClient()
        {
            uint negotiatedVersion;
            Check(WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out this.clientHandle));
        }

        ~WlanClient()
        {
            if (this.clientHandle != IntPtr.Zero)
            {
                WlanCloseHandle(this.clientHandle, IntPtr.Zero);
            }
        }

        /// <summary>
        /// The wireless interfaces of this machine.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get
            {
                IntPtr list;
                Check(WlanEnumInterfaces(this.clientHandle, IntPtr.Zero, out list));
                try
                {
                    var interfaces = new WlanInterface[Marshal.ReadInt32(list)];
                    for (var i = 0; i < interfaces.Length; i++)
                    {
                        var guid = (Guid)Marshal.PtrToStructure(list + InterfaceListHeaderSize + i * InterfaceInfoSize, typeof(Guid));
                        interfaces[i] = new WlanInterface(this, guid);
                    }
                    return interfaces;
                }
                finally
                {
                    WlanFreeMemory(list);
                }
            }
        }

        /// <summary>
        /// One wireless interface.
        /// </summary>
        public class WlanInterface
        {
            private readonly WlanClient client;
            private Guid interfaceGuid;

            internal WlanInterface(WlanClient client, Guid interfaceGuid)
            {
                this.client = client;
                this.interfaceGuid = interfaceGuid;
            }

            /// <summary>
            /// The connection the interface has now; throws when it has none.
            /// </summary>
            public WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    uint dataSize;
                    IntPtr data;
                    uint valueType;
                    Check(WlanQueryInterface(this.client.clientHandle, ref this.interfaceGuid, CurrentConnectionOpcode, IntPtr.Zero, out dataSize, out data, out valueType));
                    try
                    {
                        var ssid = new Dot11Ssid { SSIDLength = (uint)Marshal.ReadInt32(data, SsidOffset), SSID = new byte[32] };
                        Marshal.Copy(data + SsidOffset + 4, ssid.SSID, 0, ssid.SSID.Length);
                        return new WlanConnectionAttributes { wlanAssociationAttributes = new WlanAssociationAttributes { dot11Ssid = ssid } };
                    }
                    finally
                    {
                        WlanFreeMemory(data);
                    }
                }
            }
        }

        private static void Check(uint result)
        {
            if (result != 0)
            {
                throw new Win32Exception((int)result);
            }
        }

        [DllImport("wlanapi.dll")]
        private static extern uint WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanQueryInterface(IntPtr clientHandle, ref Guid interfaceGuid, int opCode, IntPtr reserved, out uint dataSize, out IntPtr data, out uint opcodeValueType);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr memory);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);
    }

    /// <summary>
    /// The attributes of a wireless connection that SolviRel reads.
    /// </summary>
    public struct WlanConnectionAttributes
    {
        public WlanAssociationAttributes wlanAssociationAttributes;
    }

    /// <summary>
    /// The association of a wireless connection.
    /// </summary>
    public struct WlanAssociationAttributes
    {
        public Dot11Ssid dot11Ssid;
    }

    /// <summary>
    /// A network name: SSIDLength valid bytes of SSID.
    /// </summary>
    public struct Dot11Ssid
    {
        public uint SSIDLength;
        public byte[] SSID;
    }
}
