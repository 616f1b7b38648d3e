/*
 * A MAUI page that collects a project name and two activities for the try-out sign-up and submits
 * them with the rest of the try-out record. On a successful sign-up, the click handler logs the
 * user in when an email and password are present. It then navigates to the completion route if the
 * first window's page is AppShell. On failure it shows the server's message instead. Both
 * constructors hide the header on small devices and raise the Next button on larger iOS devices.
 */
using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using LanvoLix;

namespace LanvoLixApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TryOutDefineProjects : UIComponents.LanvoLixBasePage
{
    /// <summary>
    /// Record shared with earlier sign-up steps; the click handler adds project, source and
    /// language to it, so it must be set before the button is used.
    /// </summary>
    private Model.TryOutInfo TryOutInfo;

    public TryOutDefineProjects()
    {
        InitializeComponent();
        // Wraps the XAML content in the base page's loading overlay; the other constructor skips
        // this step.
        Content = GetOverlayLoadingIndicator(Content);

        // Reads the record from the navigation service, so data entered on previous pages carries
        // into this submission.
        TryOutInfo = LanvoLix.MAUI.App.Services.NavigationService.TryOutInfo;
        if (Utilities.Utilities.IsASmallDevice())
        {
            HeaderImage.IsVisible = false;
        }

        if (DeviceInfo.Current.Platform == DevicePlatform.iOS && !Utilities.Utilities.IsASmallDevice())
        {                
            ButtonNext.Margin = new Thickness(6, 6, 6, 30);  // Move above the navigation bar
        }

        this.BindingContext = new Model.TryOutDefineProjectViewModel();        
    }


    /// <summary>
    /// Used when the caller already holds the try-out record and passes it in directly.
    /// </summary>
    public TryOutDefineProjects(Model.TryOutInfo tryOutInfo)
    {
        InitializeComponent();

        TryOutInfo = tryOutInfo;
        if (Utilities.Utilities.IsASmallDevice())
        {
            HeaderImage.IsVisible = false;
        }

        if (DeviceInfo.Current.Platform == DevicePlatform.iOS && !Utilities.Utilities.IsASmallDevice())
        {
            ButtonNext.Margin = new Thickness(6, 6, 6, 30);  // Move above the navigation bar
        }

        this.BindingContext = new Model.TryOutDefineProjectViewModel();
    }

    async void NextButton_Clicked(object sender, EventArgs e)
    {
        // Clears messages from a previous click before validating again.
        ValidationErrors.Text = "";
        bool valid = true;
        // Only the project name is required; the activity fields are copied as they are, even if
        // empty.
        if (string.IsNullOrEmpty(Project1.Text))
        {
            ValidationErrors.Text = L10n.Localize("TryOutProjectValidation") + Environment.NewLine;
            valid = false;
        }

        if (valid)
        {
            try
            {
                // Shows the spinner during the request; the finally block hides it on success,
                // failure or exception.
                ShowSpinner = true;
                TryOutInfo.Project = Project1.Text;
                TryOutInfo.Activity1 = Project1Activity1.Text;
                TryOutInfo.Activity2 = Project1Activity2.Text;

                // Track just where the user download the app from       
                if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                {
                    TryOutInfo.Source = "Apple";
                }
                else
                {
                    TryOutInfo.Source = "Google";
                }

                // Setting the Language variable so the server knows which language 
                // to send the activation email back to the user
                TryOutInfo.Language = L10n.Locale().Substring(0, 2);

                // The result's Success flag picks the branch, and its Message is shown on failure.
                var Result = await new LanvoLix.Services.TryOutSignUpService().SignUp(TryOutInfo);
                if (Result.Success)
                {
                    // Logging in the user
                    if (TryOutInfo.Email != null && TryOutInfo.Password != null)
                    {
                        // Login happens only when both credentials are non-null.
                        await LoginManager.Login(TryOutInfo.Email, TryOutInfo.Password);
                    }

                    // Go to details on trying out
                    if (Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page is LanvoLix.AppShell)
                        _ = Shell.Current?.GoToAsync("tryoutsignupcompleted");
                }
                else
                {
                    ValidationErrors.Text = Result.Message;
                }
            }
            catch (Exception ex)
            {
                // Reports the exception to Sentry, then rethrows it so it still propagates after
                // the spinner is hidden.
                Sentry.SentrySdk.CaptureException(ex);
                throw;
            }
            finally
            {
                ShowSpinner = false;
            }
        }
    }
}
