/*
 * Holds the completed period list item currently chosen on screen.
 */
using LanvoLix.Models;
using LanvoLix.Services;

namespace LanvoLixApp.Model;

public class CompletedPeriodViewModel
{
    public CompletedPeriodListItem SelectedItem { get; set; }
}
