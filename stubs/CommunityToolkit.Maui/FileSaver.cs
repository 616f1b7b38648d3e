// Stand-in for CommunityToolkit.Maui.Storage.FileSaver: writes the stream to a file and prints "saved <path>".
namespace CommunityToolkit.Maui.Storage;

public sealed class FileSaver
{
    public static FileSaver Default { get; } = new FileSaver();

    /// <summary>
    /// initialPath is a folder that exists, or a file name (a folder in front of it is used when it
    /// exists). Otherwise the file goes to the folder in LVX_SAVE_DIR, or the temp folder.
    /// </summary>
    public async Task<FileSaverResult> SaveAsync(string initialPath, Stream stream, CancellationToken cancellationToken)
    {
        string folder;
        string fileName;
        if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
        {
            folder = initialPath;
            fileName = "file";
        }
        else
        {
            fileName = Path.GetFileName(initialPath ?? "");
            if (fileName.Length == 0)
                fileName = "file";
            folder = Path.GetDirectoryName(initialPath ?? "");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                folder = Environment.GetEnvironmentVariable("LVX_SAVE_DIR") is { Length: > 0 } dir ? dir : Path.GetTempPath();
        }

        try
        {
            Directory.CreateDirectory(folder);
            var path = Path.GetFullPath(Path.Combine(folder, fileName));
            using (var file = File.Create(path))
            {
                await stream.CopyToAsync(file, cancellationToken);
            }
            Console.WriteLine($"saved {path}");
            return new FileSaverResult(true, path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return new FileSaverResult(false, null);
        }
    }
}

public sealed class FileSaverResult
{
    public FileSaverResult(bool isSuccessful, string filePath)
    {
        IsSuccessful = isSuccessful;
        FilePath = filePath;
    }

    public bool IsSuccessful { get; }

    public string FilePath { get; }
}
