/*
 * Splash page that binds to a SplashPageViewModel and, each time it is navigated to, plays an 800
 * ms blur animation on the logo.
 */
using LanvoLixApp.Services;
using LanvoLixApp.Utilities;

namespace LanvoLixApp.Views;

public partial class SplashPage : LanvoLixBasePage
{
    public SplashPage()
    {
        InitializeComponent();
        BindingContext = new SplashPageViewModel();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        AnimateVisibility();
    }

    private void AnimateVisibility()
    {
        ImageLogo.Intensity = 0;

        // BlurRadius rises from 0 to 10 with cubic easing, and the finished callback resets it to
        // 0.
        var imageScale = new Animation(v => { ImageLogo.BlurRadius = v; }, 0, 10, Easing.CubicIn);

        imageScale.Commit(this, "ImageLogoScale", length: 800, easing: Easing.CubicIn, finished: (v, c) => { ImageLogo.BlurRadius = 0; });
    }
}
