/*
 * Builds the settings screen in code each time the page appears. It shows the organisation and
 * user names, five switches, an admin note, an optional end-subscription button and the app
 * version. Each switch is stored as a string value in Preferences. The Set* methods read those
 * values, and the organisation's flags, to give each switch its starting state. The Toggled
 * handlers write the values back. Because the handlers are attached before the Set* methods run,
 * any starting value that moves a switch away from off fires its handler during setup.
 */
using CommunityToolkit.Mvvm.Messaging;

using LanvoLix.MAUI.App.Services.Messages;

using LanvoLix.Services;

using LanvoLixApp;

using LanvoLixApp.UIComponents;

using SolroLia.Models;

namespace LanvoLix;

public class SettingsPage : LanvoLixBasePage
{

    Switch selectTimeEntryMode;
    Switch selectFilterMode;
    Switch selectProjectFilterMode;
    Switch selectTimeIntervalMode;
    Switch selectLocationTrackingMode;

    Label LabelOrganisationCaption;
    Label LabelOrganisationValue;
    Label LabelUserCaption;
    Label LabelUserValue;
    Label LabelTimeSettings;
    Label LabelFilterSettings;
    Label LabelProjectFilterSettings;
    Label LabelTimeIntervalSettings;
    Label LabelAdminInfo;
    Label LabelVersion;
    Label LabelLocationTrackingSettings;
    Grid GridUserDetails;
    Grid GridSettingDetails;
    Button ButtonEndSubscription;
    Label LabelEndSubscriptionInfo;

    public SettingsPage()
    {
        // UserAppTheme is set on the application, so this forces the light theme for every page,
        // not just this one.
        Application.Current.UserAppTheme = AppTheme.Light;

    }

    /// <summary>
    /// Checks the login state before building the UI. If no user is logged in, the first window's
    /// root page is replaced with a new AppShell.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (await LoginManager.IsLoggedInAsync() == false)
        {
            var window = Application.Current?.Windows.FirstOrDefault();
            if (window != null)
                window.Page = new AppShell();

        }

        await this.SetupPageUI();

    }

    /// <summary>
    /// Rebuilds every control from scratch on each call, so the fields always point at the controls
    /// currently on screen.
    /// </summary>
    async Task SetupPageUI()
    {

        // The organisation may be null. SetTimeEntryMode, SetTimeIntervalMode and the
        // end-subscription check each handle that case.
        var organisation = await OrgCtx.GetAsync();

        // Two rows (organisation, user) and two star columns in a 1:2 ratio, with the caption on
        // the left and its bold value on the right.
        GridUserDetails = new Grid
        {
            Padding = 5,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
            ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength( 33.33, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength( 66.66, GridUnitType.Star)}
                    }
        };


        // One row per switch, five in all. The columns are the reverse of the user grid: the wide
        // left column holds the label and the narrow right column holds the switch.
        GridSettingDetails = new Grid
        {
            Padding = 5,
            RowSpacing = 5,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
            ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength( 66.66, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength( 33.33, GridUnitType.Star)}
                    }
        };


        // The organisation and user names come from the account saved in secure storage, not from
        // the organisation fetched above.
        var accountInfo = LanvoLix.Security.SecureStorageAccountStore.GetAccountAsync().Result;

        this.LabelOrganisationCaption = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("Organisation"), TextColor = Colors.Black };
        this.LabelOrganisationValue = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = accountInfo.Organisation, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold};
        
        this.LabelUserCaption = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("User"), TextColor = Colors.Black };
        this.LabelUserValue = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = accountInfo.UserName, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold };
        
        this.LabelTimeSettings = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("SelectTimes"), TextColor = Colors.Black, VerticalOptions = LayoutOptions.Start };
        this.LabelFilterSettings = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnableFilters"), TextColor = Colors.Black, VerticalOptions = LayoutOptions.Start };
        this.LabelProjectFilterSettings = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnableProjectFilter"), TextColor = Colors.Black, VerticalOptions = LayoutOptions.Start };
        this.LabelTimeIntervalSettings = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("Select15MinInterval"), TextColor = Colors.Black, VerticalOptions = LayoutOptions.Start };
        this.LabelLocationTrackingSettings = new Label { HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("TrackLocation"), TextColor = Colors.Black, VerticalOptions = LayoutOptions.Start };
        this.LabelAdminInfo = new Label { Margin = 10, HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("AdminInfo"), TextColor = Colors.Black, FontSize = 14, VerticalOptions = LayoutOptions.Start };
        this.LabelEndSubscriptionInfo = new Label { Margin = 10, HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EndSubscriptionInfo"), TextColor = Colors.Black, FontSize = 14, VerticalOptions = LayoutOptions.Start };
        this.LabelVersion = new Label { Margin = 10, HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("AppVersion") + " " + App.Version, TextColor = Colors.Black, FontSize = 14, VerticalOptions = LayoutOptions.Start };

        this.ButtonEndSubscription = new Button { HorizontalOptions = LayoutOptions.Center, Padding = 5, Text = L10n.Localize("EndSubscription") };

        // The "ButtonStyle" and "SwitchStyle" keys are looked up in the application resources, so
        // they must be defined there whenever Application.Current exists.
        if (Application.Current != null)
            ButtonEndSubscription.Style = (Style)Application.Current.Resources["ButtonStyle"];

        ButtonEndSubscription.Clicked += this.ButtonEndSubscription_ClickedAsync;

        // The Toggled handler is attached before SetTimeEntryMode runs. So if the organisation
        // forces start/end time entry, changing the switch to on also runs the handler, which
        // writes "EnterBeginTimeEndTime" to Preferences.
        this.selectTimeEntryMode = new Switch();
        this.selectTimeEntryMode.Toggled += SelectTimeEntryMode_Toggled;
        if (Application.Current != null)
            this.selectTimeEntryMode.Style = (Style)Application.Current.Resources["SwitchStyle"];
        this.selectTimeEntryMode.VerticalOptions = LayoutOptions.Start;
        this.SetTimeEntryMode(organisation);

        this.selectFilterMode = new Switch();
        this.selectFilterMode.Toggled += SelectFilterMode_Toggled;
        if (Application.Current != null)
            this.selectFilterMode.Style = (Style)Application.Current.Resources["SwitchStyle"];
        this.selectFilterMode.VerticalOptions = LayoutOptions.Start;
        this.SetFilterMode();

        this.selectProjectFilterMode = new Switch();
        this.selectProjectFilterMode.Toggled += SelectProjectFilterMode_Toggled;
        if (Application.Current != null)
            this.selectProjectFilterMode.Style = (Style)Application.Current.Resources["SwitchStyle"];
        this.selectProjectFilterMode.VerticalOptions = LayoutOptions.Start;
        this.SetProjectFilterMode();

        this.selectTimeIntervalMode = new Switch();
        this.selectTimeIntervalMode.Toggled += SelectTimeIntervalMode_Toggled;
        if (Application.Current != null)
            this.selectTimeIntervalMode.Style = (Style)Application.Current.Resources["SwitchStyle"];
        this.selectTimeIntervalMode.VerticalOptions = LayoutOptions.Start;
        this.SetTimeIntervalMode(organisation);

        // The handler is attached before SetLocationTrackingMode runs. If a stored value turns the
        // switch on, the permission check in SelectLocationTrackingMode_Toggled runs as the page
        // is being built.
        this.selectLocationTrackingMode = new Switch();
        this.selectLocationTrackingMode.Toggled += SelectLocationTrackingMode_Toggled;
        if (Application.Current != null)
            this.selectLocationTrackingMode.Style = (Style)Application.Current.Resources["SwitchStyle"];
        this.selectLocationTrackingMode.VerticalOptions = LayoutOptions.Start;
        this.SetLocationTrackingMode();
        

        GridUserDetails.Children.Clear();
        // Grid.Add takes the column first and then the row, so the captions go in column 0 and the
        // values in column 1.
        GridUserDetails.Add(this.LabelOrganisationCaption, 0, 0);
        GridUserDetails.Add(this.LabelOrganisationValue, 1, 0);
        GridUserDetails.Add(this.LabelUserCaption, 0, 1);
        GridUserDetails.Add(this.LabelUserValue, 1, 1);
        GridUserDetails.VerticalOptions = LayoutOptions.Start;

        GridSettingDetails.Children.Clear();
        // Each label and its switch share a row index, from 0 to 4, matching the five row
        // definitions above.
        GridSettingDetails.Add(this.LabelTimeSettings, 0, 0);
        GridSettingDetails.Add(this.selectTimeEntryMode, 1, 0);
        GridSettingDetails.Add(this.LabelFilterSettings, 0, 1);
        GridSettingDetails.Add(this.selectFilterMode, 1, 1);
        GridSettingDetails.Add(this.LabelProjectFilterSettings, 0, 2);
        GridSettingDetails.Add(this.selectProjectFilterMode, 1, 2);
        GridSettingDetails.Add(this.LabelTimeIntervalSettings, 0, 3);
        GridSettingDetails.Add(this.selectTimeIntervalMode, 1, 3);
        GridSettingDetails.Add(this.LabelLocationTrackingSettings, 0, 4);
        GridSettingDetails.Add(this.selectLocationTrackingMode, 1, 4);
        GridSettingDetails.VerticalOptions = LayoutOptions.Start;

        NavigationPage.SetTitleView(this, new PageTitle());

        // The order here sets the order on screen. The conditional end-subscription controls and
        // the version label are appended below LabelAdminInfo later on.
        var layout = new StackLayout
        { 
             Children = { 
                        new Label { FontSize = 20, Text = L10n.Localize("Settings"), HorizontalTextAlignment = TextAlignment.Center }, 
                        GridUserDetails, GridSettingDetails, LabelAdminInfo 
                    }
        };

        Content = layout;
        
        // For non-admin users the admin note stays in the layout but is hidden, so the layout's
        // child order does not change.
        if (!(await this.UserIsAdmin()))
        {
            this.LabelAdminInfo.IsVisible = false;
        }

        if (organisation != null)
        { 
            
            // Both the button and its explanation appear only for an admin of an organisation that
            // is not a demo organisation. They are added before the version label, so the version
            // stays last.
            if ((await this.UserIsAdmin()) && !organisation.DemoOrganisation)
            {
                ButtonEndSubscription.Text = L10n.Localize("EndSubscription");
                layout.Children.Add(ButtonEndSubscription);
                layout.Children.Add(LabelEndSubscriptionInfo);
            }
        }

        layout.Children.Add(LabelVersion);

        // Runs after all conditional children have been added, so the theme colours also reach the
        // end-subscription controls and the version label.
        LanvoLix.MAUI.App.Utilities.ThemeHelper.ApplyThemeColors(Content);

    }

    /// <summary>
    /// Reads the switch's own IsToggled rather than e.Value. SetFilterMode reads back the same two
    /// strings.
    /// </summary>
    void SelectFilterMode_Toggled(object sender, ToggledEventArgs e)
    {
        if (this.selectFilterMode.IsToggled)
            Preferences.Set("FilterMode", "FilterEnabled");
        else
            Preferences.Set("FilterMode", "FilterDisabled");
    }

    /// <summary>
    /// Saves the state under "ProjectFilterMode" and then broadcasts the new value as a
    /// ToggleDropdownMessage to any WeakReferenceMessenger recipients. When a stored
    /// "FilterEnabled" turns the switch on during setup, the message is sent then as well.
    /// </summary>
    void SelectProjectFilterMode_Toggled(object sender, ToggledEventArgs e)
    {
        var value = e.Value;

        if (this.selectProjectFilterMode.IsToggled)
            Preferences.Set("ProjectFilterMode", "FilterEnabled");
        else
            Preferences.Set("ProjectFilterMode", "FilterDisabled");

        WeakReferenceMessenger.Default.Send(new ToggleDropdownMessage(value));
    }

    /// <summary>
    /// "15MinInterval" means the switch is on and "DefaultInterval" means it is off.
    /// SetTimeIntervalMode compares only against "15MinInterval".
    /// </summary>
    void SelectTimeIntervalMode_Toggled(object sender, ToggledEventArgs e)
    {
        if (this.selectTimeIntervalMode.IsToggled)
            Preferences.Set("TimeIntervalMode", "15MinInterval");
        else
            Preferences.Set("TimeIntervalMode", "DefaultInterval");
    }

    /// <summary>
    /// Turning the switch on asks the operating system for permission only when the when-in-use
    /// location permission is not already granted. If permission is still not granted afterwards,
    /// the switch is turned back off, "OffLocation" is stored and an alert is shown.
    /// </summary>
    async void SelectLocationTrackingMode_Toggled(object sender, ToggledEventArgs e)
    {
        if (this.selectLocationTrackingMode.IsToggled)
        {
            
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (status != PermissionStatus.Granted)
            {
                // Prompt user for location permission
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            if (status == PermissionStatus.Granted)
            {
                Preferences.Set("LocationTrackingMode", "OnLocation");
            }
            else
            {
                // Setting IsToggled to false fires this handler again. That second run takes the
                // else branch and stores "OffLocation" before the alert is awaited.
                this.selectLocationTrackingMode.IsToggled = false;
                Preferences.Set("LocationTrackingMode", "OffLocation");

                await DisplayAlert(L10n.Localize("PermissionRequired"),
                                    L10n.Localize("LocationPermission"),
                                    L10n.Localize("Ok"));
            }

        }
        else
        {
            Preferences.Set("LocationTrackingMode", "OffLocation");
        }
    }

    /// <summary>
    /// Nothing happens unless the user confirms with "Yes". After EndSubscription completes and the
    /// completion alert is closed, the LogOff menu item is passed to AppShell.ShowMenuItem with
    /// false, but only when the first window's page is an AppShell.
    /// </summary>
    async void ButtonEndSubscription_ClickedAsync(object sender, EventArgs e)
    {
        if (await DisplayAlert(L10n.Localize("EndSubscription"), L10n.Localize("EndSubscriptionConfirm"), L10n.Localize("Yes"), L10n.Localize("No")))
        {
            await new OrganisationService().EndSubscription();

            await DisplayAlert(L10n.Localize("EndSubscription"), L10n.Localize("EndSubscriptionCompleted"), L10n.Localize("Ok"));
            
            if(Application.Current?.Windows.FirstOrDefault()?.Page is AppShell appShell) 
                await appShell.ShowMenuItem(MenuItemType.LogOff, false);
        }
    }

    /// <summary>
    /// Pops the current page off the navigation stack without awaiting it.
    /// </summary>
    void OkButton_Clicked(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    /// <summary>
    /// Delegates to IsAdminRole. SetupPageUI awaits it once for the admin note and again for the
    /// end-subscription check.
    /// </summary>
    async Task<bool> UserIsAdmin()
    {
        return await this.IsAdminRole();
    }

    void SelectTimeEntryMode_Toggled(object sender, ToggledEventArgs e)
    {
        if (this.selectTimeEntryMode.IsToggled)
            Preferences.Set("TimeEntryMode", "EnterBeginTimeEndTime");
        else
            Preferences.Set("TimeEntryMode", "EnterHoursMinutes");
    }

    /// <summary>
    /// If the organisation requires start/end times, the switch is forced on and disabled so the
    /// user cannot turn it off. Otherwise the stored preference decides. A missing key turns the
    /// switch off and stores "EnterHoursMinutes", so later reads find a key. For a null
    /// organisation nothing is set and the switch stays off.
    /// </summary>
    void SetTimeEntryMode(LanvoLixApp.Model.Organisation org)
    {
        if (org != null)
        {
            if (org.StartEndTimeOnHomePageAndApp)
            {
                selectTimeEntryMode.IsToggled = true;
                selectTimeEntryMode.IsEnabled = false;
            }
            else if (Preferences.ContainsKey("TimeEntryMode"))
            {
                // Any stored value other than "EnterBeginTimeEndTime", including an empty string,
                // leaves the switch off.
                if (Preferences.Get("TimeEntryMode", "") == "EnterBeginTimeEndTime")
                {
                    selectTimeEntryMode.IsToggled = true;
                }
                else
                {
                    selectTimeEntryMode.IsToggled = false;
                }
            }
            else
            {
                this.selectTimeEntryMode.IsToggled = false;
                Preferences.Set("TimeEntryMode", "EnterHoursMinutes");
            }
        }
    }

    /// <summary>
    /// Only the exact value "FilterEnabled" turns the switch on. With no stored key,
    /// "FilterDisabled" is written as the default.
    /// </summary>
    void SetFilterMode()
    {
        if (Preferences.ContainsKey("FilterMode"))
        {
            if (Preferences.Get("FilterMode", "") == "FilterEnabled")
            {
                selectFilterMode.IsToggled = true;
            }
            else
            {
                selectFilterMode.IsToggled = false;
            }

        }
        else
        {
            this.selectFilterMode.IsToggled = false;
            Preferences.Set("FilterMode", "FilterDisabled");
        }
    }

    /// <summary>
    /// Follows the same pattern as SetFilterMode but uses the "ProjectFilterMode" key. A stored
    /// "FilterEnabled" turns the switch on, which also runs the message-sending handler.
    /// </summary>
    void SetProjectFilterMode()
    {
        if (Preferences.ContainsKey("ProjectFilterMode"))
        {
            if (Preferences.Get("ProjectFilterMode", "") == "FilterEnabled")
            {
                selectProjectFilterMode.IsToggled = true;
            }
            else
            {
                selectProjectFilterMode.IsToggled = false;
            }

        }
        else
        {
            this.selectProjectFilterMode.IsToggled = false;
            Preferences.Set("ProjectFilterMode", "FilterDisabled");
        }
    }

    /// <summary>
    /// An organisation with Select15MinInterval forces the switch on and disables it. Unlike
    /// SetTimeEntryMode, a null organisation falls through to the stored preference, so users
    /// without an organisation still get their saved choice.
    /// </summary>
    void SetTimeIntervalMode(LanvoLixApp.Model.Organisation org)
    {
        if (org != null && org.Select15MinInterval)
        {
            selectTimeIntervalMode.IsToggled = true;
            selectTimeIntervalMode.IsEnabled = false;
        }
        else if (Preferences.ContainsKey("TimeIntervalMode"))
        {
            if (Preferences.Get("TimeIntervalMode", "") == "15MinInterval")
            {
                selectTimeIntervalMode.IsToggled = true;
            }
            else
            {
                selectTimeIntervalMode.IsToggled = false;
            }
        }
        else
        {
            this.selectTimeIntervalMode.IsToggled = false;
            Preferences.Set("TimeIntervalMode", "DefaultInterval");
        }
    }

    /// <summary>
    /// The test is the reverse of the other Set* methods: only "OffLocation" means off, and any
    /// other stored value, such as "OnLocation", turns the switch on. Turning it on runs the
    /// handler's permission check again.
    /// </summary>
    void SetLocationTrackingMode()
    {
        if (Preferences.ContainsKey("LocationTrackingMode"))
        {
            if (Preferences.Get("LocationTrackingMode", "") == "OffLocation")
            {
                selectLocationTrackingMode.IsToggled = false;
            }
            else
            {
                selectLocationTrackingMode.IsToggled = true;
            }
        }
        else
        {
            // With no stored key, tracking starts off and "OffLocation" is written, so no
            // permission prompt appears on the first visit.
            this.selectLocationTrackingMode.IsToggled = false;
            Preferences.Set("LocationTrackingMode", "OffLocation");
        }
    }

}
