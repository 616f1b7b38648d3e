/*
 * Content view that applies the theme colours to its content each time it is attached to a parent.
 */
using LanvoLix.MAUI.App.Utilities;

namespace LanvoLixApp.UIComponents;

public class LanvoLixViewCell : ContentView
{
    protected override void OnParentSet()
    {
        base.OnParentSet();

        ThemeHelper.ApplyThemeColors(Content);
    }
}
