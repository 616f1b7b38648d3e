/*
 * Shows a landing screen with a seven-slide image carousel, a login entry and a try-out button.
 * The constructor builds the slides with localized texts, hooks the carousel's change event and
 * sets the binding context. The change handler copies the current slide's two text lines into
 * labels. The try-out button either opens free signup through the app shell or signs in to a demo
 * account, and the constructor relabels the button to match.
 */
using LanvoLix;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using SolroLia.Models;

namespace SolroLia.Views;

public partial class LandingPage : LanvoLixBasePage
{
    /// <summary>
    /// Holds the slides in display order; it is the carousel's only ItemsSource, so the change
    /// handler can cast each current item to CarouselItem.
    /// </summary>
    List<CarouselItem> carouselItems;

    public LandingPage()
    {
        InitializeComponent();

        carouselItems = new List<CarouselItem>();
        carouselItems.Add(new CarouselItem { ImageSource = "carouselgroup.jpg", TextLine1 = L10n.Localize("CarouselText1"), TextLine2 = L10n.Localize("CarouselText2") } );
        carouselItems.Add(new CarouselItem { ImageSource = "carouselsketch.jpg", TextLine1 = L10n.Localize("CarouselText3"), TextLine2 = L10n.Localize("CarouselText4") } );
        carouselItems.Add(new CarouselItem { ImageSource = "carouselman.jpg", TextLine1 = L10n.Localize("CarouselText5"), TextLine2 = L10n.Localize("CarouselText6") } );        
        carouselItems.Add(new CarouselItem { ImageSource = "carouseltechnician.jpg", TextLine1 = L10n.Localize("CarouselText7"), TextLine2 = L10n.Localize("CarouselText8") } );
        carouselItems.Add(new CarouselItem { ImageSource = "carouselmasks.jpg", TextLine1 = L10n.Localize("CarouselText9"), TextLine2 = L10n.Localize("CarouselText10") } );
        carouselItems.Add(new CarouselItem { ImageSource = "carouselcalendar.jpg", TextLine1 = L10n.Localize("CarouselText11"), TextLine2 = L10n.Localize("CarouselText12") } );
        carouselItems.Add(new CarouselItem { ImageSource = "carouseltablet.jpg", TextLine1 = L10n.Localize("CarouselText13"), TextLine2 = L10n.Localize("CarouselText14") } );

        // Subscribed before ItemsSource is assigned, so a current-item change raised while the
        // items are set still updates the labels.
        TheCarousel.CurrentItemChanged += TheCarousel_CurrentItemChanged;
        TheCarousel.ItemsSource = carouselItems;

        // On iOS devices not counted as small, the button's bottom margin grows to 30 while the
        // other sides stay at 6.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS && !Utilities.IsASmallDevice())
        {
            ButtonTryOut.Margin = new Thickness(6, 6, 6, 30);
        }

        // With signup turned off, the button and info text switch to the demo-login wording,
        // matching the branch taken in TryOutButton_Clicked.
        if (!LanvoLix.App.EnableNewOrganisationSignup)
        {
            ButtonTryOut.Text = L10n.Localize("DemoLogin");
            LabelInfoText.Text = L10n.Localize("DemoHelp");
        }

        BindingContext = new LandingPageViewModel();        
    }

    private void TheCarousel_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
        CarouselItem carouselItem = (CarouselItem)e.CurrentItem;
        CarouselLabel.Text = carouselItem.TextLine1;
        CarouselLabel2.Text = carouselItem.TextLine2;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    private async void LoginItem_Clicked(object sender, EventArgs e)
    {
        // The first window's page must be an AppShell; with no window or another page type, the
        // click does nothing.
        var shell = Application.Current?.Windows.FirstOrDefault()?.Page as AppShell;
        if (shell != null)
            await shell.ShowMenuItem(MenuItemType.Login);        
    }

    private async void TryOutButton_Clicked(object sender, EventArgs e)
    {
        // With signup enabled, it navigates to free signup and returns early, so the demo login
        // below never runs.
        if (LanvoLix.App.EnableNewOrganisationSignup)
        {
            var shell = Application.Current?.Windows.FirstOrDefault()?.Page as AppShell;
            if (shell != null)            
                await shell.ShowMenuItem(MenuItemType.FreeSignUp);            

            return;
        }

        try
        {
            // On a successful demo login, the window's root becomes a new shell, which replaces
            // this page.
            if (await LoginManager.Login("admin@demo.example", "<demo-password>"))
            {
                var window = Application.Current?.Windows.FirstOrDefault();
                if (window != null)
                {
                    window.Page = new LanvoLix.AppShell();

                }
            }
            else
            {
#pragma warning disable CA1416 // Validate platform compatibility
                // A failed login shows an alert with a retry button; an exception thrown during
                // login shows the same alert with OK instead.
                await DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("LoginFailed"), L10n.Localize("Retry"));
#pragma warning restore CA1416 // Validate platform compatibility
            }
        }
        catch (System.Exception)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            await DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("LoginFailed"), "OK");
#pragma warning restore CA1416 // Validate platform compatibility
        }
    }
}
