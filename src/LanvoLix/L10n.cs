/*
 * Returns the current culture's name and resource strings looked up in that culture.
 */
using System.Globalization;
using LanvoLix.MAUI.App.Resources;

namespace LanvoLix;

public class L10n
{
    public static string Locale()
    {
        return CultureInfo.CurrentCulture.Name;
    }

    public static string Localize(string key)
    {
        var resourceManager = AppResources.ResourceManager;
        if (resourceManager == null)
            return key;

        // A key with no resource string yields an empty string, not the key itself.
        return resourceManager.GetString(key, CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
