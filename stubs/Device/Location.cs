// Stands in for the phone's Geolocation and Geocoding: the position and its address come from the host's settings.
using Microsoft.Maui.Devices.Sensors;

namespace DeviceStub;

sealed class SetLocation : IGeolocation, IGeocoding
{
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Phone.Position);

    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Phone.Position);

    public bool IsListeningForeground { get; private set; }

    public bool IsEnabled => Phone.Position != null;

    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;

    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;

    /// <summary>
    /// Only sets the flag; no LocationChanged is ever raised here, unlike the real Geolocation.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
    {
        IsListeningForeground = true;
        return Task.FromResult(true);
    }

    public void StopListeningForeground() => IsListeningForeground = false;

    /// <summary>
    /// Returns Phone.Address whatever the coordinates, unlike the real reverse geocoding.
    /// </summary>
    public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
        Task.FromResult<IEnumerable<Placemark>>(Phone.Address == null ? Array.Empty<Placemark>() : new[] { new Placemark(Phone.Address) { Location = new Location(latitude, longitude) } });

    public Task<IEnumerable<Location>> GetLocationsAsync(string address) =>
        Task.FromResult<IEnumerable<Location>>(Phone.Position == null ? Array.Empty<Location>() : new[] { Phone.Position });
}
