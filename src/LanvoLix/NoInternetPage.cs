/*
 * Shows a modal page while the device has no internet access and removes it once access returns.
 * The page listens for connectivity changes only while visible, and it also checks once on
 * appearing in case access came back before it showed. A retry button checks on demand and shows a
 * status message if the device is still offline. Each of these dismissal paths goes through
 * SafePopModalAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using LanvoLixApp.UIComponents;

namespace LanvoLix;

public class NoInternetPage : LanvoLixBasePage
{
    private readonly Label _status;

    public NoInternetPage()
    {
        Title = L10n.Localize("NoInternet");

        var retryButton = new Button { Text = L10n.Localize("Retry") };
        retryButton.Clicked += OnRetryClicked;

        var closeButton = new Button { Text = L10n.Localize("Close") };
        // On iOS the close button is hidden, so only retry or regained access can leave this page.
        closeButton.IsVisible = DeviceInfo.Platform != DevicePlatform.iOS;
        closeButton.Clicked += (_, _) => Application.Current?.Quit();

        _status = new Label
        {
            FontSize = 12,
            Opacity = 0.8,
            HorizontalOptions = LayoutOptions.Center
        };

        Content = new VerticalStackLayout
        {
            Padding = 24,
            Spacing = 16,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new Label
                {
                    Text = L10n.Localize("NoInternet"),
                    FontSize = 24,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center
                },
                new Label
                {
                    Text = L10n.Localize("NoInternetDescription"),
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center
                },
                new HorizontalStackLayout
                {
                    Spacing = 12,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = { retryButton, closeButton }
                },   
                _status
            }
        };
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribing here and unsubscribing in OnDisappearing keeps the static event from holding
        // this page after it leaves.
        Connectivity.ConnectivityChanged += OnConnectivityChanged;
        TryDismissIfOnline();
    }

    protected override void OnDisappearing()
    {
        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        base.OnDisappearing();
    }

    private void OnConnectivityChanged(object s, ConnectivityChangedEventArgs e)
    {
        if (e.NetworkAccess == NetworkAccess.Internet)
        {
            // The pop is queued onto the main thread because navigation must run there and this
            // event's thread is not guaranteed.
            MainThread.BeginInvokeOnMainThread(async () => await SafePopModalAsync());
        }
    }

    private async void OnRetryClicked(object sender, EventArgs e)
    {
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            await SafePopModalAsync();
        }
        else
        {
            // This message remains until the page is recreated, even if later retries run.
            _status.Text = L10n.Localize("RetryAgain");
        }
    }

    private async Task SafePopModalAsync()
    {
        var nav = Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation;
        // This pops only when this page is the top modal of the first window. If the appearing
        // check and the event both fire, the second call finds another page on top and does
        // nothing.
        if (nav?.ModalStack.LastOrDefault() == this)
        {
            await nav.PopModalAsync(true);
            
            var connectivityWatcher = Application.Current?.Handler?.MauiContext?.Services?
                .GetService<LanvoLix.MAUI.App.Utilities.ConnectivityWatcher>();
            // The reset is skipped when no ConnectivityWatcher is registered.
            connectivityWatcher?.ResetModalFlag();
        }
    }

    private void TryDismissIfOnline()
    {
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            MainThread.BeginInvokeOnMainThread(async () => await SafePopModalAsync());
        }
    }
}
