/*
 * Shows the signed-in user's annual leave overview, one row per year. Each time the page appears,
 * it fetches every overview record from the approval service. It keeps the records whose UserId
 * matches the stored "UserId" preference, sorts them by year and makes them the list's source. The
 * selection handler toggles each item's IsSelected flag, and the field remembers the flagged item
 * so at most one stays flagged.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanvoLixApp.Views
{
    public partial class ListOverviewAnnualLeavePage : LanvoLixBasePage
    {
        /// <summary>
        /// The item currently flagged. It is null before the first selection and after a deselect,
        /// despite the null-forgiving initializer.
        /// </summary>
        private OverviewAnnualLeaveListItem lastItemSelected = null!;

        public ListOverviewAnnualLeavePage()
        {
            InitializeComponent();
            BindingContext = new ListOverviewAnnualLeaveViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so coming back to the page reloads the data.
            await GetOverviewAnnualLeavesAsync();
        }

        private async Task GetOverviewAnnualLeavesAsync()
        {
            ApprovalService approvalService = new ApprovalService();
            List<OverviewAnnualLeave> overviewAnnualLeaves = await approvalService.GetOverviewAnnualLeaves();

            // Clearing the selection raises SelectionChanged with a null item, which the handler
            // ignores at its null check.
            OverviewAnnualLeaves.SelectedItem = null;

            // On a null or empty result, the previous ItemsSource is left in place.
            if (overviewAnnualLeaves != null && overviewAnnualLeaves.Count > 0)
            {
                var userId = Preferences.Default.Get("UserId", "");

                // The rows are sorted by ascending year.
                var items = overviewAnnualLeaves.Where(x => x.UserId == userId)
                                                .Select(x => new OverviewAnnualLeaveListItem
                                                {
                                                    Id = x.Id,
                                                    Year = x.Year,
                                                    EntitledHours = x.EntitledHours,
                                                    HoursTaken = x.HoursTaken,
                                                    Remaining = x.Remaining,
                                                    LeavePreviousYear = x.LeavePreviousYear
                                                })
                                                .OrderBy(x => x.Year);

                var observableCollection = new ObservableCollection<OverviewAnnualLeaveListItem>();
                foreach (var overviewAnnualLeave in items)
                {
                    observableCollection.Add(overviewAnnualLeave);
                }
                OverviewAnnualLeaves.ItemsSource = observableCollection;
            }
        }

        private void OverviewAnnualLeaves_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (OverviewAnnualLeaveListItem)OverviewAnnualLeaves.SelectedItem;

            if (selectedItem == null)
            {
                return;
            }

            // A flagged item is unflagged and the selection cleared. The null SelectionChanged
            // this raises returns early.
            if (selectedItem.IsSelected)
            {
                selectedItem.IsSelected = false;
                OverviewAnnualLeaves.SelectedItem = null;
                lastItemSelected = null!;
            }
            else
            {
                selectedItem.IsSelected = true;

                // Unflags the previously flagged item so only the new one stays flagged.
                if (lastItemSelected != null)
                {
                    if (lastItemSelected != selectedItem)
                    {
                        lastItemSelected.IsSelected = false;
                    }
                }

                lastItemSelected = selectedItem;
            }
        }
    }
}
