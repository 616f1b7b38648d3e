using LanvoLixApp.Model;
using Microsoft.Maui.Graphics;
using System.Numerics;
using System.Security.Cryptography;
using LanvoLixApp;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;
using LanvoLixApp.UIComponents;

namespace SolroLia.Views;

public partial class AboutPage : LanvoLixBasePage
{
    /// <summary>
    /// Hides the header on small devices, blanks two contact spans on iOS, then sets the view model
    /// that the translated spans bind to.
    /// </summary>
    public AboutPage()
    {
        InitializeComponent();
        if (LanvoLixApp.Utilities.Utilities.IsASmallDevice())
        {
            HeaderImage.IsVisible = false;
        }
        if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // These spans are set directly by name. Their XAML bindings have no source yet, since
            // BindingContext is set only below.
            AboutPageText6.Text = ""; //Apple does not want developers to link to an email address (or put email addresses) on the about page.
            AboutPageText7.Text = ""; //Apple does not want developers to link to an email address (or put email addresses) on the about page.

        }
        BindingContext = new AboutViewModel();
    }

    private void ButtonGoBack_Clicked(object sender, EventArgs e)
    {
        // Replaces the root page of the first window with a new shell, so this page is not popped
        // back to.
        Application.Current.Windows[0].Page = new LanvoLix.AppShell();
    }

}
