// Stand-in for Xam.Plugin.Connectivity: the network state comes from .NET's own network
// information, and a host is reachable when a TCP connection to it opens in time.
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Connectivity();

        class Connectivity : IConnectivity
        {
            public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

            public async Task<bool> IsRemoteReachable(string host, TimeSpan timeout)
            {
                var uri = new Uri(host);
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(uri.Host, uri.Port);
                    try
                    {
                        return await Task.WhenAny(connect, Task.Delay(timeout)) == connect && client.Connected;
                    }
                    catch (SocketException)
                    {
                        return false;
                    }
                }
            }
        }
    }
}
