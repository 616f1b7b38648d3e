/*
 * Builds a login screen in code: an email entry, a password entry, a login button and a
 * forgot-password link, stacked on a white background. The constructor forces the light theme and
 * logs off through the inherited LoginManager before it builds any controls. On a successful
 * login, the login handler either goes to the "twofactorlogin" route or replaces the first
 * window's page with a new AppShell. The forgot-password link opens a page under App.Url,
 * localized by language, in the system browser.
 */
using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using LanvoLixApp.UIComponents;
using LanvoLix.MAUI.App.Utilities;

namespace LanvoLix
{
    using LanvoLix.MAUI.App.Services;
    using CommunityToolkit.Mvvm.Messaging;

    public class LoginPage : LanvoLixBasePage
    {
        /// <summary>
        /// Kept as fields so the click handlers, which are attached before these entries are
        /// created, can read them when a click happens.
        /// </summary>
        Entry username;
        Entry password;



        public LoginPage(Application app)
        {
            Application.Current.UserAppTheme = AppTheme.Light;
            // Runs on every construction, so each time this page is shown any earlier session is
            // ended first.
            this.LoginManager.Logoff();

            if (Application.Current != null)
            {
                var buttonLogin = new Button { Text = L10n.Localize("Login") };
                buttonLogin.Style = (Style)Application.Current.Resources["ButtonStyle"];

                var linkForgotPassword = new Button { Text = L10n.Localize("ForgotPassword") };
                linkForgotPassword.BackgroundColor = Colors.Transparent;
                linkForgotPassword.FontSize = 14;
                linkForgotPassword.BorderWidth = 0;
                linkForgotPassword.TextColor = Colors.DarkGray;
                linkForgotPassword.Clicked += LinkForgotPassword_Clicked;


                var buttonDemo = new Button { Text = L10n.Localize("DemoLogin") };
                buttonDemo.Style = (Style)Application.Current.Resources["ButtonStyle"];
                buttonDemo.Scale = 0.8;

                var buttonWebsite = new Button { Text = L10n.Localize("Website") };
                buttonWebsite.Style = (Style)Application.Current.Resources["ButtonStyle"];
                buttonWebsite.Scale = 0.8;



                // The handler reads the username and password fields at click time rather than
                // capturing them now, so creating the entries further down still works.
                buttonLogin.Clicked += async (sender, e) =>
                {
                    // If either field's text is null or empty, a validation alert is shown and
                    // Login is never called.
                    if (string.IsNullOrEmpty(username?.Text) || string.IsNullOrEmpty(password?.Text))
                    {
                        await this.DisplayAlert(L10n.Localize("ValidationError"), L10n.Localize("LoginDataRequired"), L10n.Localize("Retry"));
                    }
                    else
                    {
                        var login = this.LoginManager;
                        var success = await login.Login(username.Text, password.Text);

                        if (success)
                        {
                            // The two-factor check happens only after Login succeeds. The user is
                            // then sent to the second-step route instead of straight into the main
                            // shell.
                            if(login.TwoFactorEnabled)
                            await Shell.Current.GoToAsync("twofactorlogin");
                            else
                            {
                                // Setting the window's Page swaps the whole root, so the login
                                // page is discarded rather than kept on a navigation stack. If no
                                // window exists, nothing changes.
                                var window = Application.Current?.Windows.FirstOrDefault();
                                if (window != null)
                                {
                                    window.Page = new AppShell();
                                }
                            }

                        }
                        else
                        {
                            await this.DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("LoginFailed"), L10n.Localize("Retry"));
                            // Only the password is cleared after a failed login, so the typed
                            // email stays for the retry.
                            if (this.password != null) this.password.Text = "";
                        }
                    }

                };
                // Unlike the login button, this handler skips the empty-field check and the
                // two-factor branch, and goes straight to AppShell on success.
                buttonDemo.Clicked += async (sender, e) =>
                {

                    var login = this.LoginManager;
                    var success = await login.Login("admin@demo.example", "<demo-password>");

                    if (success)
                    {
                        var window = Application.Current?.Windows.FirstOrDefault();
                            if (window != null)
                        {
                            window.Page = new AppShell();
                        }
                    }
                    else
                    {
                        await this.DisplayAlert(L10n.Localize("LoginError"), L10n.Localize("LoginFailed"), L10n.Localize("Retry"));
                    }

                };
                buttonWebsite.Clicked += async (sender, e) =>
                {
                    await Launcher.OpenAsync(new Uri("https://website.example"));
                };

                this.username = new Entry()
                {
                    Text = "",
                    TextColor = Colors.Black,
                    Keyboard = Keyboard.Email,
                    AutomationId = "Login",
                };

                this.password = new Entry()
                {
                    Text = "",
                    TextColor = Colors.Black,
                    IsPassword = true,
                    Keyboard = Keyboard.Default,
                    AutomationId = "Password",
                };

                // Both branches add the same children in the same order. The only difference is
                // that outside iOS the stack is wrapped in a ScrollView.
                if(DeviceInfo.Current.Platform == DevicePlatform.iOS)
                {
                    // Thickness(10, 40, 10, 10) gives 40 units of space at the top and 10 on the
                    // other sides.
                    StackLayout layout = new StackLayout() { BackgroundColor = Colors.White, Padding = new Thickness(10, 40, 10, 10) };
                    layout.Children.Add(new Label() { Text = L10n.Localize("Email"), TextColor = Colors.Black });
                    layout.Children.Add(username);
                    layout.Children.Add(new Label() { Text = L10n.Localize("Password"), TextColor = Colors.Black });
                    layout.Children.Add(password);
                    layout.Children.Add(buttonLogin);
                    layout.Children.Add(linkForgotPassword);

                    layout.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.Fill });

                    this.Content = layout;
                }
                else
                {
                    ScrollView sv = new ScrollView();
                    StackLayout layout = new StackLayout() { BackgroundColor = Colors.White, Padding = new Thickness(10, 40, 10, 10) };
                    layout.Children.Add(new Label() { Text = L10n.Localize("Email"), TextColor = Colors.Black });
                    layout.Children.Add(username);
                    layout.Children.Add(new Label() { Text = L10n.Localize("Password"), TextColor = Colors.Black });
                    layout.Children.Add(password);
                    layout.Children.Add(buttonLogin);
                    layout.Children.Add(linkForgotPassword);

                    layout.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.Fill });

                    sv.Content = layout;

                    this.Content = sv;
                }

                // Called after Content is assigned, so the helper receives the finished control
                // tree for the chosen platform branch.
                ThemeHelper.ApplyThemeColors(Content);
            }
        }

        private void LinkForgotPassword_Clicked(object? sender, EventArgs e)
        {
            // Takes the first two characters of the locale; for example, "de-DE" gives "de",
            // producing {App.Url}/de/Account/ForgotPassword.
            var language = L10n.Locale().Substring(0, 2);
            // The returned task is not awaited, so the handler returns before the browser opens.
            Launcher.OpenAsync(new Uri($"{App.Url}/{language}/Account/ForgotPassword"));
        }


    }
}
