using LanvoLix.Models;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Model;

/// <summary>
/// The receipts of one expense line and the receipt being added or replaced.
/// </summary>
public class ExpenseItemFilePageViewModel
{
    public ExpenseItemEntry ExpenseItemEntry { get; set; }
    public ObservableCollection<ExpenseItemFileListItem> ExpenseItemFiles { get; set; }
    public ExpenseItemFileListItem SelectedExpenseItemEntryFile { get; set; }
}
