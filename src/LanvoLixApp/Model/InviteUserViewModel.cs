/*
 * Holds a settable Title for the invite user page.
 */
namespace LanvoLixApp.Model;

public class InviteUserViewModel
{
    public string Title { get; set; }
}
