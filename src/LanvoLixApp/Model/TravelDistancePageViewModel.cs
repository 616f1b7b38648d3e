using LanvoLix.Services;
using System.Collections.ObjectModel;

namespace LanvoLixApp.Model;

/// <summary>
/// List and selection for the mileage overview.
/// </summary>
public class TravelDistancePageViewModel
{
    public List<Project> Projects { get; set; }
    public ObservableCollection<TravelDistanceEntry> TravelDistanceEntries { get; set; }
    public TravelDistanceEntry SelectedItem { get; set; }
    public TravelDistanceEntry SelectedTravelDistanceEntry { get; set; }
}
