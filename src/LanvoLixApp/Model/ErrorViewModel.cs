/*
 * Holds a settable Title for the error page.
 */
namespace LanvoLixApp.Model;

public class ErrorViewModel
{
    public string Title { get; set; }
}
