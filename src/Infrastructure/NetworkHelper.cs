using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SolviRel.Infrastructure
{
    public static class NetworkHelper
    {
        /// <summary>
        /// This machine's IPv4 address on its LAN, from an adapter that is up, not loopback and has
        /// a gateway (so not the emulator's host-only adapter); null when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetIPProperties().GatewayAddresses.Count > 0)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .FirstOrDefault();
        }

        /// <summary>
        /// The first port from start upward that no TCP listener on this machine holds.
        /// </summary>
        public static int FindNextAvailableTCPPort(int start)
        {
            var used = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port).ToList();
            var port = start;
            while (used.Contains(port))
            {
                port++;
            }
            return port;
        }
    }
}
