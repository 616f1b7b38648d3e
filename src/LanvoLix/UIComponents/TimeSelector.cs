/*
 * Stacks three time-entry views, for hours with minutes, for decimal hours only and for begin and
 * end times, and shows one of them. Which one is picked on load from the organisation settings and
 * the saved "TimeEntryMode" preference. The set and get methods forward to a child: hour values go
 * to the hours-only child when HideMinutesMode is set and to the hours-and-minutes child
 * otherwise, while begin and end times always go to the begin/end child. BeginTimeEndTimeMode
 * records which kind of entry is shown.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using LanvoLixApp.Utilities;

namespace LanvoLix.UIComponents;

public class TimeSelector : ContentView
{
    private TimeSelectorHoursMinutes timeSelectorHoursMinutes;
    private TimeSelectorBeginTimeEndTime timeSelectorBeginTimeEndTime;
    private TimeSelectorHours timeSelectorHours;
    private bool _initialized = false;

    #region common

    public TimeSelector(bool hideMinutes = false)
    {
        // Set here before any child is shown; it decides which child the hours methods and
        // setHoursMinutesEntry use.
        HideMinutesMode = hideMinutes;
        timeSelectorHoursMinutes = new TimeSelectorHoursMinutes();
        timeSelectorBeginTimeEndTime = new TimeSelectorBeginTimeEndTime();
        timeSelectorHours = new TimeSelectorHours(false);

        var stackLayout = new StackLayout();
        stackLayout.Children.Add(timeSelectorHoursMinutes);
        stackLayout.Children.Add(timeSelectorHours);
        stackLayout.Children.Add(timeSelectorBeginTimeEndTime);

        Content = stackLayout;

        // Until Loaded fires, all three children keep the default IsVisible of true, so the chosen
        // entry only appears once the view is in the tree.
        this.Loaded += OnLoaded;
        ThemeHelper.ApplyThemeColors(this.Content);
    }

    /// <summary>
    /// Runs on every Loaded event, so the entry mode is read again each time the view is loaded.
    /// </summary>
    private async void OnLoaded(object sender, EventArgs e)
    {
        await SetTimeEntryUI();
    }

    /// <summary>
    /// only works when BeginTimeEndTime mode is true
    /// </summary>
    public void SelectStartEndTime(DateTime start, DateTime end)
    {
        timeSelectorBeginTimeEndTime.SelectValues(start, end);
        timeSelectorBeginTimeEndTime.SetSelectValues();
    }

    public async void SelectHoursMinutes(int? hours, int? minutes)
    {
        if (HideMinutesMode)
        {
            // The hours-only child takes one decimal value, built from both parts by
            // TimeCalculation.CalculateHours.
            var decimalHours = TimeCalculation.CalculateHours(hours, minutes);
            timeSelectorHours.SelectValues(decimalHours);
            return;
        }

        if (timeSelectorHoursMinutes != null)
        {
            await timeSelectorHoursMinutes.SelectValues(hours, minutes);
        }
    }


    /// <summary>
    /// this gets the values from the "Hours entry" when that one is selected
    /// </summary>
    public string? GetSelectedHours()
    {
        if (HideMinutesMode)
        {
            return timeSelectorHours.GetSelectedHours();
        }

        if (timeSelectorHoursMinutes != null)
        {
            return timeSelectorHoursMinutes.GetSelectedHours();
        }
        return null;
    }

    /// <summary>
    /// this gets the values from the "Hours entry" when that one is selected
    /// </summary>
    public string? GetSelectedMinutes()
    {
        // Minutes always come from the hours-and-minutes child, also when HideMinutesMode is set.
        if (timeSelectorHoursMinutes != null)
        {
            return timeSelectorHoursMinutes.GetSelectedMinutes();
        }
        return null;
    }

    public TimeSpan GetSelectedStartTime()
    {
        return timeSelectorBeginTimeEndTime.GetSelectedStartTime();
    }

    public TimeSpan GetSelectedEndTime()
    {
        return timeSelectorBeginTimeEndTime.GetSelectedEndTime();
    }

    /// <summary>
    /// This controls what entry mode is selected
    /// </summary>
    public bool BeginTimeEndTimeMode { get; set; }

    /// <summary>
    /// Changing this after construction affects the set and get calls at once, but the visible
    /// child only changes on the next Loaded event.
    /// </summary>
    public bool HideMinutesMode { get; set; }

    private void setHoursMinutesEntry()
    {
        this.BeginTimeEndTimeMode = false;
        if (HideMinutesMode)
        {
            this.timeSelectorBeginTimeEndTime.IsVisible = false;
            this.timeSelectorHours.IsVisible = true;
            this.timeSelectorHoursMinutes.IsVisible = false;
            return;
        }
        this.timeSelectorBeginTimeEndTime.IsVisible = false;
        this.timeSelectorHours.IsVisible = false;
        this.timeSelectorHoursMinutes.IsVisible = true;
    }

    private void setBeginEndTimeEntry()
    {
        this.BeginTimeEndTimeMode = true;
        this.timeSelectorBeginTimeEndTime.IsVisible = true;
        this.timeSelectorHoursMinutes.IsVisible = false;
        this.timeSelectorHours.IsVisible = false;
    }

    /// <summary>
    /// The organisation flag wins over the preference. Otherwise a stored "EnterBeginTimeEndTime"
    /// picks begin/end entry and any other stored value picks hours and minutes. A missing key is
    /// written as "EnterHoursMinutes" so that later loads find it.
    /// </summary>
    private async Task SetTimeEntryUI()
    {
        var org = await ServiceHelper.GetService<OrganisationContext>().GetAsync();

        if (org.StartEndTimeOnHomePageAndApp)
        {
            setBeginEndTimeEntry();
        }
        else
        {
            if (Preferences.Default.ContainsKey("TimeEntryMode"))
            {
                if (Preferences.Default.Get<string>("TimeEntryMode", "") == "EnterBeginTimeEndTime")
                {
                    setBeginEndTimeEntry();
                    return;
                }
                setHoursMinutesEntry();
                return;
            }
            Preferences.Default.Set<string>("TimeEntryMode", "EnterHoursMinutes");
            setHoursMinutesEntry();
        }
    }

    #endregion
}
