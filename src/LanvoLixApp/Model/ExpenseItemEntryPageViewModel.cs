/*
 * Holds the state of the expense item entry form: the project and parent project lists with their
 * selections, the activity list and selected activity, the entry being edited and a list of
 * entries.
 */
using LanvoLix.Models;
using LanvoLix.Services;

namespace LanvoLixApp.Model;

public class ExpenseItemEntryPageViewModel
{
    public List<LanvoLix.Services.Project> Projects { get; set; }
    public List<LanvoLix.Services.Project> ParentProjects { get; set; }
    public LanvoLix.Services.Project SelectedProject { get; set; }
    public LanvoLix.Services.Project SelectedParentProject { get; set; }
    public List <Activity2> Activities { get; set; }
    public Activity2 SelectedActivity { get; set; }
    public ExpenseItemEntry SelectedTExpenseItemEntry { get; set; }
    public List<TravelDistanceEntry> ExpenseItemEntries { get; set; }
    public ExpenseItemEntry ExpenseItemEntry { get; set; }
}
