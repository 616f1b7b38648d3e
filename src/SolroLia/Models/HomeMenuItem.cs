/*
 * Describes one navigation menu entry whose MenuItemType Id decides everything else about it: its
 * route string, its localized caption, its icon file name and which page it opens. Title and
 * IconSource are computed on every read from Id, so they never hold state of their own.
 * GetDataTemplate turns a menu type into a lazily built page, and IsSelected is the only property
 * that raises PropertyChanged, which lets bound views highlight the current entry. Reassigning Id
 * raises no notification, so bound Route, Title and IconSource values keep their old text until
 * the binding is refreshed.
 */
using System.ComponentModel;
using SolroLia.Views;
using LanvoLix;

namespace SolroLia.Models;

public class HomeMenuItem : INotifyPropertyChanged
{
    /// <summary>
    /// Plain auto-property that every computed member below reads, so it should be set before the
    /// item is bound or displayed.
    /// </summary>
    public MenuItemType Id { get; set; }

    /// <summary>
    /// The raw enum member name, not localized text; for example Id = Settings yields "Settings".
    /// </summary>
    public string Route => Id.ToString();
    public string Title
    {
        get {
            // Each case passes a resource key to L10n.Localize, and several keys differ from the
            // enum name, such as Reports mapping to "ReportMenuItem" and AddTravelDistanceEntry to
            // "MileageTracking".
            switch (Id)
            {
                case MenuItemType.About:
                    // The About caption is chosen at read time by the running platform: Android
                    // uses the "About" key, and every other platform uses "AboutIOS".
                    if (global::Microsoft.Maui.Devices.DeviceInfo.Current.Platform == global::Microsoft.Maui.Devices.DevicePlatform.Android)
                    {
                        return L10n.Localize("About");
                    }
                    else
                    {
                        return L10n.Localize("AboutIOS");
                    }
                case MenuItemType.AddHours:
                    return L10n.Localize("AddHours");
                case MenuItemType.Home:
                    return L10n.Localize("Home");
                case MenuItemType.LogOff:
                    return L10n.Localize("Logout");
                case MenuItemType.Settings:
                    return L10n.Localize("Settings");
                case MenuItemType.Timer:
                    return L10n.Localize("Timer");
                case MenuItemType.InviteUser:
                    return L10n.Localize("InviteUser");
                case MenuItemType.ManageProjects:
                    return L10n.Localize("ManageProjects");
                case MenuItemType.Reports:
                    return L10n.Localize("ReportMenuItem");
                case MenuItemType.Login:
                    return L10n.Localize("Login");
                case MenuItemType.WebSite:
                    return L10n.Localize("WebSiteCaption");
                case MenuItemType.AddMaterials:
                    return L10n.Localize("Materials");
                case MenuItemType.Demo:
                    return L10n.Localize("TryDemo");
                case MenuItemType.FreeSignUp:
                    return L10n.Localize("FreeSignUp");
                case MenuItemType.TryOut:
                    return L10n.Localize("TryOut");
                case MenuItemType.TryOutNext:
                    return L10n.Localize("TryOutNext");
                case MenuItemType.TryOutDefineProjects:
                    return L10n.Localize("TryOutDefineProjects");
                case MenuItemType.TryOutSignUpCompleted:
                    return L10n.Localize("TryOutSignUpCompleted");
                case MenuItemType.ApproveHours:
                    return L10n.Localize("ApproveHours");
                case MenuItemType.PrivacyPolicy:
                    return L10n.Localize("PrivacyPolicyMenuItem");
                case MenuItemType.RequestLeave:
                    return L10n.Localize("RequestLeaveMenuItem");
                case MenuItemType.ApproveLeave:
                    return L10n.Localize("ApproveLeaveMenuItem");
                case MenuItemType.AddTravelDistanceEntry:
                    return L10n.Localize("MileageTracking");
                case MenuItemType.AddExpenseEntry:
                    return L10n.Localize("Expenses");
                case MenuItemType.MarkPeriodAsCompleted:
                    return L10n.Localize("MarkPeriodAsCompleted");
                case MenuItemType.CostsOverview:
                    return L10n.Localize("CostsOverview");
                // Any menu type without a case above shows its enum name as is, with no
                // localization.
                default:
                    return Id.ToString();
            }
        }
    }
    public string IconSource
    {
        get
        {
            // Icons are plain file names; some types share one image, such as FreeSignUp and Demo
            // both using free.png and ApproveHours reusing the AddHours image.
            switch (Id)
            {
                case MenuItemType.AddHours:
                    return "timemanagement.png";
                case MenuItemType.LogOff:
                    return "logout.png";
                case MenuItemType.Settings:
                    return "settings.png";
                case MenuItemType.Timer:
                    return "hourglass.png";
                case MenuItemType.ManageProjects:
                    return "projects.png";
                case MenuItemType.InviteUser:
                    return "user.png";
                case MenuItemType.Login:
                    return "login.png";
                case MenuItemType.WebSite:
                    return "website.png";
                case MenuItemType.AddMaterials:
                    return "materials.png";
                case MenuItemType.FreeSignUp:
                    return "free.png";
                case MenuItemType.Demo:
                    return "free.png";
                case MenuItemType.ApproveHours:
                    return "timemanagement.png";
                case MenuItemType.RequestLeave:
                    return "listleaverequests.png";
                case MenuItemType.ApproveLeave:
                    return "approveleave.png";
                case MenuItemType.AddTravelDistanceEntry:
                    return "car.png";
                case MenuItemType.AddExpenseEntry:
                    return "expenses.png";
                case MenuItemType.MarkPeriodAsCompleted:
                    return "checkmark.png";
                case MenuItemType.CostsOverview:
                    return "costs.png";
                // Types with no icon case, including Home, About, Reports, PrivacyPolicy and the
                // TryOut steps, fall back to this placeholder image.
                default:
                    return "icontransparantblack.png";
            }
        }
    }

    /// <summary>
    /// Switches on the id argument, not on the Id property, so the caller picks the page. The
    /// lambda runs only when the template creates content, and each run builds a fresh page
    /// instance.
    /// </summary>
    public DataTemplate GetDataTemplate(MenuItemType id)
    {
        return new DataTemplate(() =>
        {
            switch (id)
            {
                // LogOff and Home both open the same landing page.
                case MenuItemType.LogOff:
                    return new LandingPage();
                case MenuItemType.About:
                    return new AboutPage();
                case MenuItemType.Home:
                    return new LandingPage();
                case MenuItemType.Settings:
                    return new LanvoLix.SettingsPage();
                case MenuItemType.Timer:
                    // The timer page is always built with the argument 1 from this menu.
                    return new LanvoLix.TimerPage(1);
                case MenuItemType.AddHours:
                    // AddHours and Demo open the same list page and differ only in the boolean
                    // passed, false here and true for Demo.
                    return new LanvoLixApp.Views.ListHoursPage(false);
                case MenuItemType.Login:
                    // Application.Current is read when the template builds the page, not when
                    // GetDataTemplate is called.
                    return new LanvoLix.LoginPage(Microsoft.Maui.Controls.Application.Current);
                case MenuItemType.Demo:
                    return new LanvoLixApp.Views.ListHoursPage(true);
                case MenuItemType.FreeSignUp:
                    return new LanvoLixApp.Views.TryOutPage();
                case MenuItemType.TryOutNext:
                    return new LanvoLixApp.Views.TryOutNextPage();
                case MenuItemType.TryOutDefineProjects:
                    return new LanvoLixApp.Views.TryOutDefineProjects();
                case MenuItemType.TryOutSignUpCompleted:
                    return new LanvoLixApp.Views.TryOutSignUpCompleted();
                case MenuItemType.InviteUser:
                    return new InviteUserPage();
                case MenuItemType.ManageProjects:
                    return new LanvoLixApp.Views.ListProjectsPage();
                case MenuItemType.Reports:
                    return new LanvoLixApp.Views.ReportsPage();
                case MenuItemType.AddMaterials:
                    return new LanvoLixApp.Views.ListMaterialEntriesPage();
                case MenuItemType.ApproveHours:
                    return new LanvoLixApp.Views.ListApprovedPeriodsPage(); 
                case MenuItemType.AddTravelDistanceEntry:
                    return new LanvoLixApp.Views.ListTravelDistanceEntriesPage();
                case MenuItemType.AddExpenseEntry:
                    return new LanvoLixApp.Views.ListExpenseEntriesPage();
                case MenuItemType.MarkPeriodAsCompleted:
                   return new LanvoLixApp.Views.CompletedPeriodPage();
                case MenuItemType.CostsOverview:
                   return new LanvoLixApp.Views.CostsOverviewPage();
                // Types with no case here, such as RequestLeave, ApproveLeave, PrivacyPolicy and
                // TryOut, open the landing page.
                default:
                    return new LandingPage();
            }
        });
    }

    /// <summary>
    /// Backing field for IsSelected; false until something selects the item.
    /// </summary>
    bool isSelected;
    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // The event fires on every assignment, even when the new value equals the old one, so
            // listeners may get repeated notifications.
            isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Leaves Id at the enum's default value, so callers set Id after construction.
    /// </summary>
    public HomeMenuItem()
    {

    }
}
