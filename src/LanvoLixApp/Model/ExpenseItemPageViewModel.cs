/*
 * Holds the observable list of expense items and the entry currently selected in it.
 */
using LanvoLix.Models;
using LanvoLix.Services;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Model;

public class ExpenseItemPageViewModel
{
    public ObservableCollection<ExpenseItemEntry> ExpenseItemEntries { get; set; }
    public ExpenseItemEntry SelectedItem { get; set; }
}
