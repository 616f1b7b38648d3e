/*
 * Navigation page whose bar background is set to a fixed hex colour, whichever constructor is
 * used.
 */
using LanvoLix.MAUI.App.Utilities;

namespace LanvoLixApp.UIComponents;

public class LanvoLixNavigationPage : NavigationPage
{
    public LanvoLixNavigationPage()
    {
        BarBackgroundColor = Color.FromArgb("#1B3147");
    }

    public LanvoLixNavigationPage(Page root) : base(root)
    {
        BarBackgroundColor = Color.FromArgb("#1B3147");
    }
}
