// Stands in for the phone's FilePicker and MediaPicker: a pick returns the file the host was told to give (null = cancelled).
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace DeviceStub;

sealed class GivenFilePicker : IFilePicker, IMediaPicker
{
    /// <summary>
    /// Every pick or capture ignores its options, such as file types, and takes Phone.NextFile,
    /// clearing it; multiple picks give at most one file.
    /// </summary>
    static FileResult Take()
    {
        var path = Phone.NextFile;
        Phone.NextFile = null;
        return path == null ? null : PickedFile.Create(Path.GetFullPath(path));
    }

    public Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(Take());

    public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) =>
        Task.FromResult<IEnumerable<FileResult>>(Take() is { } file ? new[] { file } : Array.Empty<FileResult>());

    public bool IsCaptureSupported => true;

    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) =>
        Task.FromResult(Take() is { } file ? new List<FileResult> { file } : new List<FileResult>());

    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => PickPhotosAsync(options);

    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());
}
