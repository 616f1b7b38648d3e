/*
 * A view with hour and minute pickers that is built once, on first Loaded, after the 15-minute
 * interval setting has been read. Minutes come in 5-minute steps, or in 15-minute steps when the
 * stored preference or the organisation enables that mode. SelectValues stashes values until the
 * pickers exist, and OnLoaded then applies them. The getters return the selected item text.
 */
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Utilities;

namespace LanvoLix.UIComponents;

public class TimeSelectorHoursMinutes : ContentView
{
    Picker? hoursPicker;
    Picker? minutesPicker;

    // Keep last-provided values if caller invokes SelectValues before UI is built
    private int? _pendingHours;
    /// <summary>
    /// Both pending values stay set after they are applied. Any later SelectValues call on the
    /// built view sets the pickers directly.
    /// </summary>
    private int? _pendingMinutes;

    public TimeSelectorHoursMinutes()
    {
        // If caller set values during construction, apply them after layout
        Loaded += OnLoaded; // Maui has ContentView.Loaded
    }

    async void OnLoaded(object? sender, EventArgs e)
    {
        // Built once: loading the view again keeps its pickers and the user's selection.
        if (hoursPicker is not null)
            return;
        // The interval setting is read before the pickers are built, so the minute list matches
        // the interval mode from the start.
        var is15 = await Is15MinIntervalEnabled();

        // Picker creation and the Content assignment run on the main thread because they change
        // the UI.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            InitiateHoursPicker();
            InitiateMinutesPicker(is15);

            Content = new StackLayout
            {
                Children =
            {
                new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = L10n.Localize("EnterHours"),
                    TextColor = Colors.Black
                },
                hoursPicker,

                new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = L10n.Localize("EnterMinutes"),
                    TextColor = Colors.Black
                },
                minutesPicker
            }
            };

            // Theme colors are applied to the finished layout. Then the stashed values are
            // replayed, but only if at least one was set.
            ThemeHelper.ApplyThemeColors(Content);

            // If caller set values during construction, apply them after layout
            if (_pendingHours.HasValue || _pendingMinutes.HasValue)
                await SelectValues(_pendingHours, _pendingMinutes);
        });
    }

    // ---- Public backward-compatible API ----
    public async Task SelectValues(int? hours, int? minutes)
    {
        // If not yet loaded, stash and return (we'll apply in OnLoaded)
        if (hoursPicker is null || minutesPicker is null)
        {
            _pendingHours = hours;
            _pendingMinutes = minutes;
            return;
        }

        if (hours.HasValue)
        {
            string wantedHours = hours.ToString();
            // A value that is not in the list is appended rather than rejected. For example, hours
            // 45 becomes item "45" at index 41, after 0..40.
            if (!hoursPicker.Items.Contains(wantedHours))
                hoursPicker.Items.Add(wantedHours);
            hoursPicker.SelectedIndex = hoursPicker.Items.IndexOf(wantedHours);
        }

        if (minutes.HasValue)
        {
            // In 15-minute mode a value that is not a multiple of 15 resets to 0, so 20 becomes 0
            // and 30 stays 30. In 5-minute mode, 7 is left as is and appended as "7" after "55".
            var is15 = await Is15MinIntervalEnabled();
            // Normalize minutes if interval mode demands
            if (is15 && (minutes % 15 != 0))
                minutes = 0;

            string wantedMinutes = minutes.ToString();
            if (!minutesPicker.Items.Contains(wantedMinutes))
                minutesPicker.Items.Add(wantedMinutes);
            minutesPicker.SelectedIndex = minutesPicker.Items.IndexOf(wantedMinutes);
        }
    }

    /// <summary>
    /// Returns null when nothing is selected. The view must already have loaded, because
    /// hoursPicker and minutesPicker are null until then.
    /// </summary>
    public string GetSelectedHours()
        => hoursPicker.SelectedIndex >= 0 ? hoursPicker.Items[hoursPicker.SelectedIndex] : null;

    public string GetSelectedMinutes()
        => minutesPicker.SelectedIndex >= 0 ? minutesPicker.Items[minutesPicker.SelectedIndex] : null;

    private void InitiateHoursPicker()
    {
        hoursPicker = new Picker { VerticalOptions = LayoutOptions.Center };

        // 0..40
        for (int i = 0; i < 41; i++)
            hoursPicker.Items.Add(i.ToString());

        // With 41 items, each index equals its hour, so index 0 is "0".
        hoursPicker.SelectedIndex = 0;
    }

    private void InitiateMinutesPicker(bool user15)
    {
        minutesPicker = new Picker { VerticalOptions = LayoutOptions.Center };

        // 5-min intervals unless 15-min mode is on
        int step = user15 ? 15 : 5;
        // A step of 5 gives 12 items (0..55); a step of 15 gives 4 (0, 15, 30, 45).
        for (int m = 0; m < 60; m += step)
            minutesPicker.Items.Add(m.ToString());

        minutesPicker.SelectedIndex = 0;
    }

    private async Task<bool> Is15MinIntervalEnabled()
    {
        // OrganisationContext is resolved from the service container on every call, which includes
        // every SelectValues call that passes minutes.
        var org = await ServiceHelper.GetService<OrganisationContext>().GetAsync();
        string? mode = null;
        if (Preferences.Default.ContainsKey("TimeIntervalMode"))
            mode = Preferences.Default.Get("TimeIntervalMode", "");

        // Either source turns on 15-minute mode. The preference must equal "15MinInterval"
        // exactly; any other value falls back to the organisation flag, and a null organisation
        // counts as off.
        return (mode == "15MinInterval") || (org != null && org.Select15MinInterval);
    }
}
