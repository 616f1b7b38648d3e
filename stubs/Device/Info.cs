// Stands in for the phone's DeviceInfo (an Android phone), DeviceDisplay, AppInfo and FileSystem (real temporary folders).
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace DeviceStub;

sealed class PhoneInfo : IDeviceInfo, IDeviceDisplay, IAppInfo, IFileSystem
{
    public string Model => "Headless";
    public string Manufacturer => "LanvoLix";
    public string Name => "Headless phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;

    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

    public string PackageName => "com.lanvolix.app";
    string IAppInfo.Name => "LanvoLix";
    string IAppInfo.VersionString => AppVersion.ToString(3);
    Version IAppInfo.Version => AppVersion;
    public string BuildString => AppVersion.Revision.ToString();
    /// <summary>
    /// Does nothing here, whereas the real AppInfo opens the app's settings page on the device.
    /// </summary>
    public void ShowSettingsUI() { }
    /// <summary>
    /// Always Light here, whatever the system theme; the real AppInfo reports the theme the device
    /// is set to.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    static Version AppVersion => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

    readonly string root = Directory.CreateTempSubdirectory("lanvolix-phone-").FullName;
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
