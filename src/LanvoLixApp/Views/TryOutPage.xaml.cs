using LanvoLix;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;

using System.Text.RegularExpressions;

namespace LanvoLixApp.Views;

/// <summary>
/// Page where a prospective user enters the details needed to try out the app.
/// </summary>
public partial class TryOutPage : LanvoLixBasePage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TryOutPage"/> class.
    /// </summary>
    public TryOutPage()
    {
        this.InitializeComponent();

        if (Utilities.Utilities.IsASmallDevice() == true)
        {
            HeaderImage.IsVisible = false;
        }

        if (DeviceInfo.Current.Platform == DevicePlatform.iOS && !Utilities.Utilities.IsASmallDevice())
        {
            ButtonNext.Margin = new Thickness(6, 6, 6, 30);
        }

        this.BindingContext = new TryOutViewModel();
    }

    /// <summary>
    /// Next button Clicked event handler.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private void NextButton_Clicked(object sender, EventArgs e)
    {
        bool validated = true;
        ValidationErrors.Text = string.Empty;

        if (string.IsNullOrEmpty(this.FirstName.Text))
        {
            // Assigns rather than appends, as the first check; the later checks use += to list
            // every failure together.
            ValidationErrors.Text = L10n.Localize("FirstNameRequired") + Environment.NewLine;
            validated = false;
        }

        if (string.IsNullOrEmpty(this.LastName.Text))
        {
            ValidationErrors.Text += L10n.Localize("LastNameRequired") + Environment.NewLine;
            validated = false;
        }

        if (string.IsNullOrEmpty(this.Company.Text))
        {
            ValidationErrors.Text += L10n.Localize("CompanyRequired") + Environment.NewLine;
            validated = false;
        }

        if (string.IsNullOrEmpty(this.Email.Text))
        {
            ValidationErrors.Text += L10n.Localize("EmailRequired") + Environment.NewLine;
            validated = false;
        }
        else
        {
            // Only reached for non-empty text, so the email message is either "required" or
            // "invalid", never both.
            if (!this.IsValidEmail(this.Email.Text))
            {
                ValidationErrors.Text += L10n.Localize("EmailInvalid") + Environment.NewLine;
                validated = false;
            }
        }

        if (!string.IsNullOrEmpty(this.TelephoneNo.Text))
        {
            if (!this.IsValidTelephoneNo(this.TelephoneNo.Text))
            {
                // No trailing newline here, so the privacy message below adds its own leading one.
                // Without it, the two messages would share a line.
                ValidationErrors.Text += L10n.Localize("TelephoneNoInvalid");
                validated = false;
            }
        }

        if (this.AcceptPrivacyStatement.IsChecked == false)
        {
            ValidationErrors.Text += Environment.NewLine + L10n.Localize("MustAcceptPrivacyPolicy");
            validated = false;
        }

        if (validated == true)
        {
            TryOutInfo info = new TryOutInfo()
            {
                FirstName = this.FirstName.Text,
                LastName = this.LastName.Text,
                Email = this.Email.Text,
                Company = this.Company.Text,
                TelephoneNo = this.TelephoneNo.Text,
            };

            // Navigation and storing the details happen only when the root page is the Shell.
            // Otherwise valid input does nothing and no message is shown.
            if (Application.Current?.Windows.FirstOrDefault()?.Page is AppShell)
            {
                LanvoLix.MAUI.App.Services.NavigationService.TryOutInfo = info;
                // The navigation task is discarded, so the handler returns before navigation
                // finishes and any failure is not observed here.
                _ = Shell.Current.GoToAsync("tryoutnextpage");
            }
        }
    }

    /// <summary>
    /// Checks if an email address is valid.
    /// </summary>
    /// <param name="emailaddress">The email address to check.</param>
    /// <returns>bool indicating whether email is valid.</returns>
    private bool IsValidEmail(string emailaddress)
    {
        try
        {
            // The parsed address is not used; only whether the constructor throws FormatException
            // matters. Any other exception type propagates to the caller.
            var addr = new System.Net.Mail.MailAddress(emailaddress);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Checks if telephone number is valid format.
    /// </summary>
    /// <param name="telephoneNo">The telephone number to validate.</param>
    /// <returns>bool indicating validity.</returns>
    private bool IsValidTelephoneNo(string telephoneNo)
    {
        // Empty means the optional phone number was left out, so it counts as valid.
        if (string.IsNullOrEmpty(telephoneNo))
        {
            return true;
        }

        // Accepts an optional '+', a first digit 1-9, then 1 to 14 more digits, so spaces, dashes
        // and brackets fail. The length test then caps the whole string, '+' included, at 12
        // characters: "+31612345678" (12) passes, "+316123456789" (13) fails.
        if (!Regex.IsMatch(telephoneNo, @"^\+?[1-9]\d{1,14}$") || telephoneNo.Length >= 13)
        {
            return false;
        }

        return true;
    }
}
