// Stand-in for Xam.Plugin.Connectivity's abstraction: only the members the app calls.
using System;
using System.Threading.Tasks;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }

        Task<bool> IsRemoteReachable(string host, TimeSpan timeout);
    }
}
