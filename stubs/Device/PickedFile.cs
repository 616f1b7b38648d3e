// Stands in for the phone's picked-file object: a FileResult whose OpenReadAsync reads the file from disk.
// MAUI's portable FileResult cannot open files (its internal PlatformOpenReadAsync throws), so a subclass that
// overrides it is emitted at run time, in an assembly allowed to see Essentials' internals.
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Storage;

namespace DeviceStub;

public static class PickedFile
{
    static readonly Lazy<Type> type = new(Emit);

    public static FileResult Create(string path) => (FileResult)Activator.CreateInstance(type.Value, path, ContentType(path));

    /// <summary>The body of the emitted PlatformOpenReadAsync.</summary>
    public static Task<Stream> Open(FileBase file) => Task.FromResult<Stream>(File.OpenRead(file.FullPath));

    static string ContentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".gif" => "image/gif",
        ".pdf" => "application/pdf",
        ".txt" => "text/plain",
        _ => "application/octet-stream",
    };

    static Type Emit()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("DeviceStub.PickedFiles"), AssemblyBuilderAccess.Run);
        assembly.SetCustomAttribute(new CustomAttributeBuilder(
            typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "Microsoft.Maui.Essentials" }));
        var type = assembly.DefineDynamicModule("PickedFiles").DefineType("PickedFile", TypeAttributes.Public | TypeAttributes.Sealed, typeof(FileResult));

        var args = new[] { typeof(string), typeof(string) };
        var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, args).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldarg_2);
        il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor(args));
        il.Emit(OpCodes.Ret);

        var open = type.DefineMethod("PlatformOpenReadAsync", MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
        il = open.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(PickedFile).GetMethod(nameof(Open)));
        il.Emit(OpCodes.Ret);
        type.DefineMethodOverride(open, typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic));
        return type.CreateType();
    }
}
