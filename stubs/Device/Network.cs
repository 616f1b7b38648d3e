// Stands in for the phone's Connectivity: online over WiFi until the host switches it off, raising ConnectivityChanged.
using Microsoft.Maui.Networking;

namespace DeviceStub;

sealed class SwitchableConnectivity : IConnectivity
{
    bool online = true;

    public NetworkAccess NetworkAccess => online ? NetworkAccess.Internet : NetworkAccess.None;

    public IEnumerable<ConnectionProfile> ConnectionProfiles => online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    /// <summary>Forgets the listeners of an earlier app.</summary>
    public void Clear() => ConnectivityChanged = null;

    public void Set(bool value)
    {
        if (value == online)
            return;
        online = value;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}
