/*
 * Code-behind for the login page. It sets a LoginPageViewModel as its binding context and forwards
 * button events to the view model, most of them queued with MainThread.BeginInvokeOnMainThread.
 * Logout clears the logged-in flag, logs out through the registered IDataService, clears saved
 * credentials and then navigates to login.
 */
using Microsoft.Extensions.Logging;
using LanvoLixApp.Services;
using LanvoLixApp.Utilities;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Model;
using Syncfusion.Maui.Inputs;
namespace LanvoLixApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginPage : LanvoLixBasePage
{
    public LoginPage()
    {
        InitializeComponent();
        // ILoggerFactory must be registered with DependencyService before this page is
        // constructed.
        var factory = DependencyService.Resolve<ILoggerFactory>();
        _logger = factory.CreateLogger<LoginPage>();
        BindingContext = new LoginPageViewModel();
    }

    protected async override void OnAppearing()
    {
        await InitializePage(login);
    }

    void ProceedButton_Unfocused(object? sender, EventArgs e)
    {
        // needed for ezpassword
        MainThread.BeginInvokeOnMainThread(() => viewModel.DelayedUnfocused());
    }

    /// <summary>
    /// Command execution is queued on the main thread rather than run inside the click handler.
    /// </summary>
    void ProceedButton_Clicked(object sender, EventArgs e)
    {
        _logger.LogDebug("Proceed button clicked");
        MainThread.BeginInvokeOnMainThread(() => viewModel.ProceedCommand.Execute(null));
    }

    void LogoutButton_Clicked(object sender, EventArgs e)
    {
        _logger.LogDebug("Logout button clicked");
        // Logout runs in this order: flag, service logout, saved credentials, then navigation.
        User.Instance.IsLoggedIn = false;
        DependencyService.Get<IDataService>().Logout();
        viewModel.ClearSavedCredentials();
        NavigateToLogin();
    }

    void RegisterButton_Clicked(object sender, EventArgs e)
    {
        _logger.LogDebug("Register button clicked");
        MainThread.BeginInvokeOnMainThread(() => viewModel.RegisterCommand.Execute(null));
    }

    void ForgotPasswordButton_Clicked(object sender, EventArgs e)
    {
        _logger.LogDebug("Forgot password button clicked");
        MainThread.BeginInvokeOnMainThread(() => viewModel.ForgotPasswordCommand.Execute(null));
    }

    void c_LostFocusEvent(object sender, FocusEventArgs e)
    {
    }

    private void LogoffTile_Tapped(object sender, MauiPopup.TappedEventArgs e)
    {
        // Both branches close the popup that raised the tap.
        if (viewModel.IsSignedIn)
            (e.Sender as PopupReloaded).Close();
        else
        {
            (e.Sender as PopupReloaded).Close();
        }
    }
}
