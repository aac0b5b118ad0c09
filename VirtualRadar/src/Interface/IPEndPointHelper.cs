using System;
using System.Net;
using System.Net.Sockets;

namespace VirtualRadar.Interface
{
    /// <summary>
    /// Methods that help when working with IP end points.
    /// </summary>
    public static class IPEndPointHelper
    {
        /// <summary>
        /// Returns true if the end point is on this machine or on a private network.
        /// </summary>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        /// <remarks>
        /// Loopback addresses, the IPv4 private ranges 10/8, 172.16/12 and 192.168/16 and the
        /// IPv6 link-local and site-local addresses are all local or LAN addresses.
        /// </remarks>
        public static bool IsLocalOrLanAddress(IPEndPoint endPoint)
        {
            IPAddress address = endPoint.Address;
            bool result = IPAddress.IsLoopback(address);
            if(!result) {
                switch(address.AddressFamily) {
                    case AddressFamily.InterNetwork:
                        byte[] bytes = address.GetAddressBytes();
                        result = bytes[0] == 10 ||
                                 (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31) ||
                                 (bytes[0] == 192 && bytes[1] == 168);
                        break;
                    case AddressFamily.InterNetworkV6:
                        result = address.IsIPv6LinkLocal || address.IsIPv6SiteLocal;
                        break;
                }
            }

            return result;
        }
    }
}
