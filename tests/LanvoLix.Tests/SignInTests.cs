/*
 * Checks sign-in and what follows it: field and password checks, two-factor codes, the menu by
 * role and organisation setting, settings switches, log-off, the demo, ending a subscription and
 * the no-internet screen. Most tests run on the shared backend; the subscription test starts its
 * own.
 */
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class SignInTests : AppTest
{
    /// <summary>
    /// Kept to reach the shared Store for the organisation setting test.
    /// </summary>
    readonly Backend backend;

    public SignInTests(Backend backend) : base(backend) => this.backend = backend;

    [Fact]
    public async Task SignInChecksTheFieldsAndThePassword()
    {
        Assert.Contains("alert Validation error: Enter your email and password.", await Run("menu Login", "tap Login"));

        var screen = await SignIn("user@acme.example", "wrong");
        Assert.Contains("alert Login error: Login failed.", screen);
        // The appended newline makes the match require the Password entry to end right after the
        // colon, meaning the retry left it empty, even when it is the screen's last line.
        Assert.Contains("entry Password: \n", await Run("answer Retry") + "\n");

        Assert.Contains("opened https://timesheet-maker.example/en/Account/ForgotPassword", await Run("tap Forgot password"));
    }

    [Fact]
    public async Task TheMenuFollowsRoleAndOrganisationSettings()
    {
        var user = await SignIn("user@acme.example", "User#2024");
        Assert.Contains("menu: Hours | Materials |", user);
        Assert.DoesNotContain("Invite user", user);
        Assert.DoesNotContain("Approve hours", user);

        var store = backend.Server.Services.GetRequiredService<Store>();
        var organisation = store.Organisations.First(o => o.Name == "Acme Installations");
        // Changed on the shared store, so the finally below puts it back for the other tests.
        organisation.HideMaterialsFeature = true;
        try
        {
            await Run("menu Logout");
            // An organisation admin gets Invite user and the approval items, and Materials is gone
            // once the organisation hides it.
            var admin = await SignIn("orgadmin@acme.example", "OrgAdmin#2024");
            Assert.Contains("| Invite user | Approve hours |", admin);
            Assert.Contains("| Approve leave |", admin);
            Assert.DoesNotContain("Materials", admin);
        }
        finally
        {
            organisation.HideMaterialsFeature = false;
        }
    }

    [Fact]
    public async Task TwoFactorAccountsNeedTheirCode()
    {
        Assert.StartsWith("== Two-factor login ==", await SignIn("twofactor@acme.example", "TwoFactor#2024"));
        Assert.Contains("alert Login error: The verification code is not valid.", await Run("type TwoFactorCode = 111111", "tap Verify"));

        // A wrong code gives an alert with Retry; the right code lands on Hours.
        var screen = await Run("answer Retry", "type TwoFactorCode = 246810", "tap Verify");
        Assert.StartsWith("== Hours ==", screen);
        Assert.Contains("label: Acme Installations", await Run("menu Settings"));
    }

    [Fact]
    public async Task LogOffShowsTheLandingPageAndTheLoggedOutMenu()
    {
        await SignIn("admin@acme.example", "Admin#2024");
        Assert.StartsWith("== Home ==\nmenu: Home | About | Login | Try the demo\n", await Run("menu Logout"));
        // After logout the Settings item no longer exists in the menu.
        Assert.Contains("error: no menu item Settings", await Run("menu Settings"));
    }

    [Fact]
    public async Task TheLandingButtonOpensTheDemo()
    {
        var screen = await Run("tap Open the demo");
        Assert.StartsWith("== Try the demo ==\nmenu: Home | Try the demo | Manage projects | Reports | Logout\n", screen);
        Assert.Contains("label: This is a demo", screen);
    }

    [Fact]
    public async Task SettingsKeepTheSwitches()
    {
        await SignIn("user@acme.example", "User#2024");
        var screen = await Run("menu Settings");
        Assert.Contains("switch Use 15-minute intervals: off", screen);
        // The off switch is stored under the TimeIntervalMode preference as DefaultInterval.
        Assert.Equal("DefaultInterval", Preferences.Get("TimeIntervalMode", ""));

        await Run("switch Enable filters = on", "menu Hours");
        Assert.Contains("switch Enable filters: on", await Run("menu Settings"));
        // Checked on the plain user's first Settings screen: ending the subscription is not
        // offered there.
        Assert.DoesNotContain("End subscription", screen);
    }

    [Fact]
    public async Task AnAdminCanEndTheSubscription()
    {
        // Ending the subscription makes later sign-ins of this account fail, so the test runs on a
        // separate server and app, leaving the shared backend's orgadmin usable.
        var own = BackendServer.Start();
        try
        {
            var app = Host.Driver.Start(own.Url());
            foreach (var command in new[] { "menu Login", "type Email = orgadmin@acme.example", "type Password = OrgAdmin#2024", "tap Login", "menu Settings", "tap End subscription" })
                await app.Run(command);
            Assert.Contains("alert End subscription: Your subscription has been ended.", await app.Run("answer Yes"));
            Assert.StartsWith("== Home ==", await app.Run("answer OK"));
            // The two screens are joined, so the login error may appear on either one.
            Assert.Contains("alert Login error", await app.Run("menu Login") + await SignInOn(app));
        }
        finally
        {
            // Stopped even when an assertion failed.
            await own.StopAsync();
        }
    }

    static async Task<string> SignInOn(Host.Driver app)
    {
        await app.Run("type Email = orgadmin@acme.example");
        await app.Run("type Password = OrgAdmin#2024");
        return await app.Run("tap Login");
    }

    [Fact]
    public async Task NoInternetShowsANoticeUntilTheConnectionIsBack()
    {
        Assert.StartsWith("== No internet connection ==", await Run("network off"));
        Assert.Contains("Still no connection. Try again later.", await Run("tap Retry"));
        Assert.StartsWith("== Home ==", await Run("network on"));
    }
}
