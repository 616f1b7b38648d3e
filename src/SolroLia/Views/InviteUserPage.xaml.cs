/*
 * Lets a logged-in user invite someone by email to their organisation with a chosen role. The
 * constructor adjusts the layout for device size and platform, and OnAppearing replaces the
 * window's root page with the shell when no login is found. The invite button validates the email
 * field and then sends the request. The radio button handlers keep SelectedRole current, and that
 * value goes both into the request and onto the completion page. The organisation id, organisation
 * name and requester email come from stored preferences.
 */
using CommunityToolkit.Maui;
using System.ComponentModel;
using System.Net.Mail;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLix;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Model;
using LanvoLixApp.Utilities;
namespace SolroLia.Views
{
    [DesignTimeVisible(false)]
    public partial class InviteUserPage : LanvoLixBasePage
    {
        /// <summary>
        /// Defaults to "User" so an invite sent before either radio button changes still carries a
        /// role.
        /// </summary>
        private string SelectedRole = "User";
        public InviteUserPage()
        {
            InitializeComponent();

            if(DeviceInfo.Current.Platform == DevicePlatform.iOS)
            { 
                if (!Utilities.IsASmallDevice())
                {
                    // Only larger iOS devices get the extra 30-unit bottom margin under the invite
                    // button.
                    ButtonInviteUser.Margin = new Thickness(6, 6, 6, 30);
                }
            }

            if (Utilities.IsASmallDevice())
            {
                // Small devices hide the header image on every platform, not just iOS.
                HeaderImage.IsVisible = false;
            }

            // Set the binding context for your XAML page
            this.BindingContext = new InviteUserViewModel();
        }

        // Override OnAppearing() to check login state and navigate accordingly.
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Debug logging for login state changes
            System.Diagnostics.Debug.WriteLine("InviteUserPage: OnAppearing - Checking login state");

            // Verify the user's login state when the page is about to appear.
            if (!(await LoginManager.IsLoggedInAsync()))
            {
                // Debug logging for login state changes
                System.Diagnostics.Debug.WriteLine("InviteUserPage: OnAppearing - Username/password unavailable or logged out. Redirecting to login.");

                // If not logged in, redirect to the login page (replacing the whole application content).
                var window = Application.Current?.Windows.FirstOrDefault();
                if (window != null)
                {
                    // Replacing the window's page discards the current navigation stack instead of
                    // pushing onto it.
                    window.Page = new AppShell();
                }
            }
        }

        private async void ButtonInviteUser_Clicked(object sender, EventArgs e)
        {
            bool validationSucceeded = true;

            // Cleared first because errors are appended with +=, so messages from an earlier
            // attempt would otherwise pile up.
            ValidationErrors.Text = "";

            if (String.IsNullOrEmpty(Email.Text))
            {
                ValidationErrors.Text += L10n.Localize("EmailRequired") + Environment.NewLine;
                validationSucceeded = false;

            }
            else if (!IsValidEmail(Email.Text))
            {
                ValidationErrors.Text += L10n.Localize("EmailInvalid");
                validationSucceeded = false;
            }

            if (validationSucceeded)
            {
                // Validation done, process
                if (await InviteUser())
                    await Navigation.PushAsync(new InviteUserCompletedPage(new UserInvitedInfo() { Email = Email.Text, Organisation = Preferences.Default.Get("UserOrganisation", ""), Role = SelectedRole }));
                else
                    ValidationErrors.Text = L10n.Localize("InviteUserError");
            }
        }

        private async Task<bool> InviteUser()
        {
                        
            // Keeps the first two characters of the locale, for example "fr-FR" becomes "fr".
            string language = L10n.Locale().Substring(0, 2);

            // The request expires seven days after the device's local time. Guid.Parse throws
            // FormatException if the stored organisation id is empty or malformed.
            return await new LoginService().NewUserRequest(new LanvoLix.Models.NewUserRequest
            {
                Email = Email.Text,
                ExpirationDate = DateTime.Now.AddDays(7),
                Id = Guid.NewGuid(),
                Language = language,
                OrganisationId = Guid.Parse(Preferences.Default.Get("UserOrganisationId", "")),
                RequestorEmail = Preferences.Default.Get("UserEmail", ""),
                Role = SelectedRole
            });

        }
        private bool IsValidEmail(string emailaddress)
        {
            try
            {
                // The MailAddress constructor throws FormatException for text it cannot parse,
                // such as "ab" with no "@", and that is mapped to false.
                MailAddress m = new MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private void RadioButtonUser_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged also fires when a button is unchecked, so only the newly checked
            // button sets the role.
            if (e.Value == true)
            {
                SelectedRole = "User";
            }
        }

        private void RadioButtonAdmin_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value == true)
            {
                SelectedRole = "Admin";
            }
        }
    }
}
