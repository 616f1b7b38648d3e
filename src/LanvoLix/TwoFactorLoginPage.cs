/*
 * Builds the code form in the constructor. The verify button sends the typed code to
 * LoginService.VerifyTwoFactorCode and, when the code is accepted, replaces the window's root page
 * with a new AppShell.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Services;
using LanvoLixApp.UIComponents;

namespace LanvoLix
{
    /// <summary>
    /// Route "twofactorlogin": asks for the code of a two-factor account after its password was
    /// accepted; a verified code completes the sign-in.
    /// </summary>
    public class TwoFactorLoginPage : LanvoLixBasePage
    {
        readonly Entry code;

        public TwoFactorLoginPage()
        {
            Title = L10n.Localize("TwoFactorLogin");
            // The numeric keyboard suits codes made only of digits.
            code = new Entry { Text = "", TextColor = Colors.Black, Keyboard = Keyboard.Numeric, AutomationId = "TwoFactorCode" };

            var buttonVerify = new Button { Text = L10n.Localize("TwoFactorVerify") };
            buttonVerify.Style = (Style)Application.Current.Resources["ButtonStyle"];
            buttonVerify.Clicked += async (sender, e) =>
            {
                // An empty code is rejected here, before any call to the service.
                if (string.IsNullOrEmpty(code.Text))
                {
                    await this.DisplayAlert(L10n.Localize("ValidationError"), L10n.Localize("TwoFactorCodeRequired"), L10n.Localize("Retry"));
                }
                else if (await new LoginService().VerifyTwoFactorCode(code.Text))
                {
                    // Only the first window's root page is replaced.
                    var window = Application.Current?.Windows.FirstOrDefault();
                    if (window != null)
                    {
                        // Setting a new root page takes this page out of view together with its
                        // navigation.
                        window.Page = new AppShell();
                    }
                }
                else
                {
                    await this.DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("TwoFactorCodeInvalid"), L10n.Localize("Retry"));
                    // The rejected code is cleared so that the next attempt starts empty.
                    code.Text = "";
                }
            };

            StackLayout layout = new StackLayout() { BackgroundColor = Colors.White, Padding = new Thickness(10, 40, 10, 10) };
            layout.Children.Add(new Label() { Text = L10n.Localize("TwoFactorCode"), TextColor = Colors.Black });
            layout.Children.Add(code);
            layout.Children.Add(buttonVerify);
            this.Content = new ScrollView { Content = layout };
            ThemeHelper.ApplyThemeColors(Content);
        }
    }
}
