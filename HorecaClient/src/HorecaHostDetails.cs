/*
 * Provides a factory that copies IPAddress, PhysicialAddress, Registered and Description from a
 * HostDiscoveryArgs into a new HorecaHostDetails, the type HostRequest takes to reach a host.
 */
using System.Net.Sockets;
using System.Net;
using UDPEvents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Net.Mime.MediaTypeNames;

#pragma warning disable

namespace HorecaClient
{
    public class HorecaHostDetails : HostDiscoveryArgs
    {
        public static HorecaHostDetails FromEventArgs(HostDiscoveryArgs Args) =>
            new HorecaHostDetails
            {
                IPAddress = Args.IPAddress,
                PhysicialAddress = Args.PhysicialAddress,
                Registered = Args.Registered,
                Description = Args.Description
            };
    }
}
