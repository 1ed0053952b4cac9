/*
 * Contract that VpnApiClient implements: Data holds the last answer, Refresh fetches a new one and
 * Clear empties it.
 */
using System;
using System.Threading.Tasks;

namespace Dalrotia.VPN.Core
{
    public interface IVpnApiClient<T>
    {
        T Data { get; }

        event EventHandler DataChanged;

        Task Refresh(string query);

        void Clear();
    }
}
