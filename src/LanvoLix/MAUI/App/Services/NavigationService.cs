/*
 * Holds static slots that any code can set and later read, so each slot keeps one value for the
 * whole process until overwritten.
 */
using LanvoLixApp.Model;
using System.Collections.Generic;

namespace LanvoLix.MAUI.App.Services
{
    public static class NavigationService
    {
        public static TryOutInfo TryOutInfo { get; set; }
        public static ExpenseItemEntry ExpenseItemEntry { get; set; }
        public static List<HoursEntry> HoursEntries { get; set; }
        public static LanvoLix.Models.LeaveRequestListItem LeaveRequestListItem { get; set; }
    }
}
