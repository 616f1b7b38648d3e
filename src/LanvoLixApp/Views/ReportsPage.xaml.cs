using System.Net;
using LanvoLix;
using LanvoLix.Security;
using LanvoLixApp.Model;

namespace LanvoLixApp.Views;

public partial class ReportsPage : UIComponents.LanvoLixBasePage
{
    /// <summary>
    /// Constructor for the ReportsPage
    /// </summary>
    public ReportsPage()
    {
        InitializeComponent();
        // The iOS hint is hidden on every platform; only the general ReportInfo label shows.
        ReportInfoIOS.IsVisible = false;
        BindingContext = new ReportViewModel();
    }

    /// <summary>
    /// If user is not logged in within LanvoLix, it will redirect to the login page, else it will do what page should do.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Replacing the window's page with a new AppShell leaves this page; the nested ifs mean
        // nothing happens when no window exists.
        if (!await LoginManager.IsLoggedInAsync()) //check if user need to login again        
            if (Application.Current?.Windows.FirstOrDefault() is { } window)
                window.Page = new AppShell();
    }

    /// <summary>
    /// Event handler for Download Excel Report Button to open website where report can be created
    /// </summary>
    private async void DownloadExcel_Clicked(object sender, EventArgs e)
    {
        if (UserIsAdmin())
        {
            await OpenWebsiteAsync("Report/DownloadReport");
        }
        else
        {
            await OpenWebsiteAsync("Report/DownloadReportUser");
        }
    }

    /// <summary>
    /// Event handler for Display Overview Button to open website where overview can be created
    /// </summary>
    private async void DisplayOverviews_Clicked(object sender, EventArgs e)
    {
        // Non-admins get no action at all from this button.
        if (UserIsAdmin())
        {
            await OpenWebsiteAsync("Report");
        }
    }

    /// <summary>
    /// Checks userRole
    /// </summary>
    /// <returns>true if user is admin or org admin. False if not</returns>
    private bool UserIsAdmin()
    {
        // Blocks on the async store with .Result on the UI thread; a null account throws before
        // the role check.
        AccountInfo account = SecureStorageAccountStore.GetAccountAsync().Result;
        // Only these two exact, case-sensitive role strings count as admin; any other or missing
        // role gets the per-user pages.
        if (account.Role == "Admin" || account.Role == "OrgAdmin")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Opens up the website to generate the specific report.
    /// </summary>
    /// <param name="page">url string that specifies the page that will be visited</param>
    private async Task OpenWebsiteAsync(string page)
    {
        // Uses only the first two characters of the locale, e.g. "de-CH" becomes "de"; a locale
        // shorter than two characters throws here.
        string language = L10n.Locale().Substring(0, 2);

        // get access token and encode it to pass it on to website
        string accessToken = (await LoginManager.GetAccessToken(true)).AccessToken;
        // The token is URL-encoded so characters like '+', '/' and '=' survive as one query value;
        // destUrl and language are inserted as given, so page paths must already be URL-safe.
        string url = "{0}/{1}/Account/LoginToken?destUrl={2}&access_token={3}";

        await Launcher.OpenAsync(new Uri(string.Format(url, App.Url, language, page, WebUtility.UrlEncode(accessToken))));
    }


    /// <summary>
    /// Event handler for Download Weekly Statement Button to open website where statement can be created
    /// </summary>
    private async void DownloadWeeklyStatement_Clicked(object sender, EventArgs e)
    {
        if (UserIsAdmin())
        {
            await OpenWebsiteAsync("Report/DownloadWeeklyStatements");
        }
        else
        {
            await OpenWebsiteAsync("Report/DownloadWeeklyStatementsUser");
        }
    }

    /// <summary>
    /// Event handler for Download Monthly Statement Button to open website where statement can be created
    /// </summary>
    private async void DownloadMonthlyStatement_Clicked(object sender, EventArgs e)
    {
        if (UserIsAdmin())
        {
            await OpenWebsiteAsync("Report/DownloadMonthlyStatements");
        }
        else
        {
            await OpenWebsiteAsync("Report/DownloadMonthlyStatementsUser");
        }
    }
}
