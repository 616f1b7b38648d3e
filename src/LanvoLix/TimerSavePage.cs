/*
 * Shows a modal screen that finishes a running timer: it shows the project, the activity, an
 * optional hourly rate and the timer's progress, and it collects a comment and a travel flag. Each
 * time the page appears, it checks the login, switching the window root to a new AppShell when
 * logged out, and then builds the whole UI in code. Save runs Validate first. It then writes the
 * comment, the travel flag and the local time zone data onto the timer object passed in, stops the
 * timer through TimerService, pops the modal, selects the Add Hours shell item and sends a
 * PoppedMessage. Cancel only pops the modal.
 */
using CommunityToolkit.Mvvm.Messaging;
using EzPasswordValidator.Checks;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Platform;
using LanvoLix.MAUI.App.Services;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Services;
using LanvoLixApp.UIComponents;
using SolroLia.Models;
using System.Text;

namespace LanvoLix
{
    public class TimerSavePage : LanvoLixBasePage
    {
        /// <summary>
        /// These three names are only shown as label text; they are not sent with the saved timer.
        /// </summary>
        private string projectName;
        private string activityName;
        private string hourlyRateName;

        Label hourlyRateLabel = null;
        Label progressLabel;
        Entry commentEntry;
        Switch travelSwitch;
        Grid buttonGrid;
        Button saveButton;
        Button cancelButton;
        /// <summary>
        /// This is the object that Save changes in place and passes to StopTimer; its Progress
        /// fills the large label and its StopDateTime is checked in Validate.
        /// </summary>
        private Timer timer;

        public TimerSavePage() 
        {
            // UserAppTheme is set on the Application, so this forces dark mode for the whole app,
            // not just this page.
            Application.Current.UserAppTheme = AppTheme.Dark;
        }

        public TimerSavePage(Timer timer, string projectName, string activityName, string hourlyRateName) 
        {
            Application.Current.UserAppTheme = AppTheme.Dark;

            this.projectName = projectName;
            this.activityName = activityName;
            this.hourlyRateName = hourlyRateName;
            this.timer = timer;
        }
        /// <summary>
        /// Any error during setup, including the login check, is reported and shown in an alert.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // When the check fails, the first window's root becomes a new AppShell, but
                // execution still continues to SetupPageUI below.
                var isLoggedIn = await LoginManager.IsLoggedInAsync();
                if (!isLoggedIn)
                    if (Application.Current?.Windows.FirstOrDefault() is Window mainWindow)
                        mainWindow.Page = new AppShell(); // Start at Login


                // Everything is rebuilt on each appearance, so Content is replaced and the click
                // handlers are attached to new button instances.
                await this.SetupPageUI();
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                await DisplayAlert(L10n.Localize("AnErrorHasOccurred"), ex.Message, L10n.Localize("Ok"));
            }
        }
        private async Task SetupPageUI()
        {
            NavigationPage.SetTitleView(this, new PageTitle());

            commentEntry = new Entry();
            // The label is always created, and its visibility follows the organisation's
            // HourlyRatesEnabled setting a few lines below.
            hourlyRateLabel = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = $"{L10n.Localize("HourlyRate")} {hourlyRateName}" };
            hourlyRateLabel.TextColor = Colors.Black;

            commentEntry.TextColor = Colors.Black;

            // Organisation settings are fetched here and again in Validate, so each use sees the
            // value current at that time.
            var orgSettings = (await OrgCtx.GetAsync());
            if (orgSettings.HourlyRatesEnabled)
            {
                hourlyRateLabel.IsVisible = true;
            }
            else
            {
                hourlyRateLabel.IsVisible = false;
            }

            travelSwitch = new Switch();

            // Progress is read once while the page is built; nothing here rebinds or refreshes the
            // label afterwards.
            progressLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, FontSize = 48, Text = timer.Progress, TextColor = Colors.Black};

            var stackLayout = new StackLayout
            {
                Children =
                {
                    new Label { HorizontalTextAlignment = TextAlignment.Start, Text = $"{L10n.Localize("Project")} {projectName}" , TextColor = Colors.Black},
                    new Label { HorizontalTextAlignment = TextAlignment.Start, Text = $"{L10n.Localize("Activity")} {activityName}", TextColor = Colors.Black },
                    new Border
                           {
                               Content = progressLabel,
                               Background = Colors.White,
                               Stroke = Colors.Black,
                               StrokeThickness = 1,
                               StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                               {
                                   CornerRadius = 6
                               },
                               Padding = new Thickness(12),
                               Margin = new Thickness(0, 10),
                               HorizontalOptions = LayoutOptions.Fill,
                               Shadow = new Shadow
                               {
                                   Brush = Brush.Black,
                                   Offset = new Point(2,2),
                                   Opacity = 0.2f,
                                   Radius = 6
                               }
                           },
                    new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterComment"), TextColor = Colors.Black, FontAttributes = FontAttributes.Bold },
                    commentEntry,
                    new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("TravelTime"), TextColor = Colors.Black, FontAttributes = FontAttributes.Bold },
                    travelSwitch
                }
            };

            // Save button
            saveButton = new Button
            {
                Text = L10n.Localize("SaveButton"),
                TextColor = Colors.White,
                Style = (Style)Application.Current.Resources["ButtonStyle"]
            };

            // Cancel button
            cancelButton = new Button
            {
                Text = L10n.Localize("CancelButton"),
                TextColor = Colors.White,
                Style = (Style)Application.Current.Resources["ButtonStyle"]
            };

            // Attach event handlers
            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;

            // Create grid for layout
            this.buttonGrid = new Grid
            {
                Padding = new Thickness(5),
                ColumnSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                }
            };

            // The two columns of 50 star units each split the width equally, with Cancel on the
            // left and Save on the right.
            buttonGrid.Add(cancelButton, 0, 0);
            buttonGrid.Add(saveButton, 1, 0);

            NavigationPage.SetTitleView(this, new PageTitle());

            var layout = new StackLayout
            {
                BackgroundColor = Colors.White,
                Padding = new Thickness(10, 40, 10, 10),
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    new ContentView {
                        Content=new Label { HorizontalTextAlignment = TextAlignment.Center, Text = L10n.Localize("SaveTime"), Scale = 2, TextColor = Colors.Black },
                        Padding=new Thickness(5)
                        },
                        stackLayout,
                        buttonGrid
                }
            };
            // The layout is wrapped by the base page's loading overlay, which the ShowSpinner flag
            // in Save toggles around the stop call.
            this.Content = GetOverlayLoadingIndicator(layout);

            // Theme colours are applied after Content is assigned, so they cover the overlay
            // wrapper as well as the layout.
            ThemeHelper.ApplyThemeColors(this.Content);
        }
        /// <summary>
        /// Returns an empty string when every check passes; otherwise it returns the joined
        /// localized messages, which the caller shows in one alert.
        /// </summary>
        private async Task<string> Validate()
        {
            var errors = new StringBuilder();

            // Validate comment if provided
            if (!string.IsNullOrEmpty(commentEntry.Text) && commentEntry.Text.Length > 140)
            {
                // The limit is 140 characters: a 141-character comment fails, and 141 is formatted
                // into the message. An empty or null comment skips the check.
                errors.Append(string.Format(L10n.Localize("ValidateComment"), commentEntry.Text.Length));
            }

            // Get organization settings
            var orgSettings = (await OrgCtx.GetAsync());

            // Validate future time entries if not allowed
            if (orgSettings.DisallowFutureTimeEntries)
            {
                // This is the last tick of the local day: for a date D it is D 23:59:59.9999999. A
                // stop time of D+1 00:00 fails, and any stop time on D passes.
                var todayEnd = DateTime.Today.AddDays(1).AddTicks(-1);
                if (timer.StopDateTime > todayEnd)
                {
                    errors.Append(L10n.Localize("ValidationFuture") + Environment.NewLine);
                }
            }

            return errors.ToString();
        }
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Closes without touching the timer, so nothing is saved or stopped.
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// This is an async void event handler, so each await path catches its own exceptions and
        /// reports them instead of letting them escape.
        /// </summary>
        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            string validationMessage;
            try
            {
                // An exception while validating is reported and ends the save before the spinner
                // is shown or the timer is changed.
                validationMessage = await Validate();
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                await DisplayAlert(L10n.Localize("AnErrorHasOccurred"), ex.Message, L10n.Localize("Ok"));
                return;
            }
            if (string.IsNullOrEmpty(validationMessage))
            {
                try
                {
                    this.ShowSpinner = true;
                    // An empty comment leaves any comment already on the timer unchanged rather
                    // than clearing it.
                    if (!string.IsNullOrEmpty(commentEntry.Text))
                    {
                        timer.Comment = commentEntry.Text;
                    }

                    // The travel flag is always overwritten from the switch, including when it is
                    // off.
                    timer.Travel = travelSwitch.IsToggled;
                    timer.TimeZone = TimeZoneInfo.Local.Id;
                    // The offset in effect now, daylight saving included: +2 in summer for a zone
                    // at +1 with +1 summer time.
                    timer.UtcTimeOffSet = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks;

                    var timerService = new TimerService();
                    // All fields are set before this call, so StopTimer receives the comment,
                    // travel flag and zone data together.
                    await timerService.StopTimer(this.timer);

                    // Pop Modal Page if needed
                    if (Shell.Current.Navigation.ModalStack.Any() && Shell.Current.Navigation.ModalStack.Any())
                    {
                        // Pops this page's modal first, so the tab change below happens on the
                        // shell underneath it.
                        await this.Navigation.PopModalAsync();
                    }

                    await NavigateBackToAddHoursPage();

                    // The message is sent only after a successful stop and navigation; a failure
                    // above skips it.
                    WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
                }
                catch (Exception ex)
                {
                    Sentry.SentrySdk.CaptureException(ex);
                    await DisplayAlert(L10n.Localize("AnErrorHasOccurred"), ex.Message, L10n.Localize("Ok"));
                }
                finally
                {
                    // Runs on both success and failure, so the overlay never stays visible after
                    // an error.
                    this.ShowSpinner = false;
                }
            }
            else
            {
                // On a validation failure the page stays open with its inputs intact, and the
                // timer is left untouched.
                await DisplayAlert(L10n.Localize("Error"), validationMessage, "OK");
            }
        }
        private async Task NavigateBackToAddHoursPage()
        {
            // When the root page is not an AppShell, no tab is selected and the method returns
            // without doing anything.
            if (Application.Current?.Windows.FirstOrDefault()?.Page is AppShell shell)
            {
                // Ensure the Add Hours tab is selected
                await shell.ShowMenuItem(MenuItemType.AddHours, false);
            }
        }
    }
}
