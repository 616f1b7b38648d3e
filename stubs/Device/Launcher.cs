// Stands in for the phone's Launcher: records each address it is asked to open and reports "opened <uri>".
using Microsoft.Maui.ApplicationModel;

namespace DeviceStub;

sealed class RecordingLauncher : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Phone.Opened.Add(uri.ToString());
        Phone.Report($"opened {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Phone.Opened.Add(request.File.FullPath);
        Phone.Report($"opened {request.File.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}
