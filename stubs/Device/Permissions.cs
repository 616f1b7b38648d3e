// Stands in for the phone's permission prompts: every permission is granted. MAUI's portable Permissions has no
// replaceable implementation (its methods throw), so those methods are patched at run time with Harmony.
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;

namespace DeviceStub;

static class GrantedPermissions
{
    public static void Install()
    {
        var harmony = new Harmony("DeviceStub.Permissions");
        var type = typeof(Permissions.BasePlatformPermission);
        harmony.Patch(type.GetMethod(nameof(Permissions.BasePermission.CheckStatusAsync)), prefix: new HarmonyMethod(typeof(GrantedPermissions), nameof(Granted)));
        harmony.Patch(type.GetMethod(nameof(Permissions.BasePermission.RequestAsync)), prefix: new HarmonyMethod(typeof(GrantedPermissions), nameof(Granted)));
        harmony.Patch(type.GetMethod(nameof(Permissions.BasePermission.ShouldShowRationale)), prefix: new HarmonyMethod(typeof(GrantedPermissions), nameof(NoRationale)));
        harmony.Patch(type.GetMethod(nameof(Permissions.BasePermission.EnsureDeclared)), prefix: new HarmonyMethod(typeof(GrantedPermissions), nameof(Declared)));
    }

    static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    static bool NoRationale(ref bool __result)
    {
        __result = false;
        return false;
    }

    static bool Declared() => false;
}
