// Stands in for the phone's file-type lists of the file picker (FilePickerFileType.Images and the others): their
// portable versions throw, so the methods that make them are patched at run time with Harmony.
using HarmonyLib;
using Microsoft.Maui.Storage;

namespace DeviceStub;

static class FileTypes
{
    public static void Install()
    {
        var harmony = new Harmony("DeviceStub.FileTypes");
        foreach (var method in AccessTools.GetDeclaredMethods(typeof(FilePickerFileType)))
            if (method.IsStatic && method.Name.StartsWith("Platform") && method.ReturnType == typeof(FilePickerFileType))
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(FileTypes), nameof(AnyFile)));
    }

    static bool AnyFile(ref FilePickerFileType __result)
    {
        __result = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>> { { DevicePlatform.Android, new[] { "*/*" } } });
        return false;
    }
}
