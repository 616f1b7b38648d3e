/*
 * Tests that drive the app through scripted screen commands and assert on the returned screen
 * text. The sign-up test walks the whole self-service flow, checking each step's validation
 * messages, then uses the new admin account and tries to register the same email again. The
 * invitation test signs in as an existing admin and checks both the confirmation screen and the
 * request recorded in the store. Both depend on the static sign-up flag, which the field
 * initializer sets and Dispose clears.
 */
using LanvoLixApi;
using Microsoft.Extensions.DependencyInjection;

namespace LanvoLix.Tests;

public class TryOutTests : AppTest, IDisposable
{
    // Set before the app starts (field initializers run before the base constructor), as a build that offers the sign-up does.
    readonly bool signUpOffered = LanvoLix.App.EnableNewOrganisationSignup = true;
    readonly Store store;

    /// <summary>
    /// The store is taken from the running server's services so the test can inspect what the
    /// invitation flow records.
    /// </summary>
    public TryOutTests(Backend backend) : base(backend) => store = backend.Server.Services.GetRequiredService<Store>();

    /// <summary>
    /// The flag is static, so it is cleared after each test to keep other tests from seeing the
    /// sign-up.
    /// </summary>
    public void Dispose() => LanvoLix.App.EnableNewOrganisationSignup = false;

    [Fact]
    public async Task TheSignUpCreatesAnOrganisationWhoseAdminIsSignedIn()
    {
        // Tapping Next with every field empty reports all missing fields on one label.
        var screen = await Run("tap Try it now", "tap Next");
        Assert.Contains("label: Enter your first name. Enter your last name. Enter your company name. Enter an email address.", screen);
        Assert.Contains("You must accept the privacy policy.", screen);
        Assert.Contains("label: The email address is not valid. The telephone number is not valid.",
            await Run("type First name = Fiona", "type Last name = Founder", "type Company = Fresh Start", "type Email = fiona.fresh.example", "type Telephone number = 12ab", "check privacy = on", "tap Next"));
        await Run("type Email = fiona@fresh.example", "type Telephone number = +31612345678", "tap Next");

        // "abcdE" has 5 characters, no digit and no symbol, so it fails all three rules.
        Assert.Contains("label: The password must have 6 to 60 characters. The password must contain a number. The password must contain a symbol.",
            await Run("type Password = abcdE", "tap Next"));
        await Run("type Password = Fresh#2025", "tap Next");
        Assert.Contains("label: Enter a project name.", await Run("tap Next"));
        Assert.Contains("label: Your account is ready.", await Run("type Project name = Website", "type First activity = Design", "type Second activity = Build", "tap Next"));

        Assert.StartsWith("== Hours ==\nmenu: Hours |", await Run("tap Start tracking hours"));
        Assert.Contains("row 1: Website | Active | Shown in reports | Description | - | Activity not required | Time tracking code not required | Activities | Build | Design",
            await Run("menu Manage projects", "tap Website"));
        // Website is the only project, so deleting it leaves no rows.
        Assert.DoesNotContain("row 1", await Run("tap Delete", "answer Yes"));

        // The email differs only in case and the telephone is left out, yet the duplicate is
        // reported only at the final project step.
        await Run("menu Logout", "tap Try it now", "type First name = Fiona", "type Last name = Again", "type Company = Second", "type Email = FIONA@fresh.example",
            "check privacy = on", "tap Next", "type Password = Fresh#2025", "tap Next");
        Assert.Contains("label: This e-mail address is already registered", await Run("type Project name = Other", "tap Next"));
    }

    [Fact]
    public async Task AnAdminInvitesAUser()
    {
        await SignIn("admin@acme.example", "Admin#2024");
        Assert.Contains("label: Enter an email address.", await Run("menu Invite user", "tap Send invitation"));
        Assert.Contains("label: The email address is not valid.", await Run("type Email address = not-an-email", "tap Send invitation"));

        var screen = await Run("type Email address = new.colleague@acme.example", "tap Administrator", "tap Send invitation");
        Assert.Contains("label: Acme Installations\nlabel: An invitation has been sent to new.colleague@acme.example as Administrator.", screen);
        // The store is read under a lock, and the role is recorded as "Admin" although the screen
        // shows "Administrator".
        lock (store)
            Assert.Contains(store.NewUserRequests, r => r.Email == "new.colleague@acme.example" && r.Role == "Admin" && r.RequestorEmail == "admin@acme.example");

        // Inviting another user reopens the form with an empty email entry.
        Assert.Contains("entry Email address: \n", await Run("tap Invite another user"));
        Assert.StartsWith("== Hours ==", await Run("back", "tap Back"));
    }
}
