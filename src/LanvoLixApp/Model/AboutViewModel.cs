/*
 * Holds a settable Title for the About page.
 */
namespace LanvoLixApp.Model;

public class AboutViewModel
{
    public string Title { get; set; }
}
