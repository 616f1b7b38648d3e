/*
 * Holds the user list item currently chosen on the approved period screen.
 */
using LanvoLix.Models;
using LanvoLix.Services;

namespace LanvoLixApp.Model;

public class ApprovedPeriodViewModel
{
    public UserListItem SelectedItem { get; set; }
}
