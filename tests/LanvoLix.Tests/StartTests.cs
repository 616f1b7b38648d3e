/*
 * Checks that the app opens on the landing page with the logged-out menu and demo button, and that
 * the About page opens from that menu.
 */
namespace LanvoLix.Tests;

public class StartTests : AppTest
{
    public StartTests(Backend backend) : base(backend) { }

    [Fact]
    public async Task StartsOnTheLandingPageWithTheLoggedOutMenu()
    {
        var screen = await Run("screen");
        Assert.StartsWith("== Home ==\nmenu: Home | About | Login | Try the demo\n", screen);
        Assert.Contains("button: Open the demo", screen);

        screen = await Run("menu About");
        Assert.Contains("Time tracking made simple", screen);
    }
}
