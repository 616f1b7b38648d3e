/*
 * Lets the user pick a start and an end time of day, building its controls once, on first load,
 * after the organisation settings arrive. With the 15-minute interval on and Android as the
 * platform, two dialog pickers limited to quarter hours are opened by buttons, and their choices
 * are shown in labels. Otherwise two standard time pickers are used, and on iOS with the interval
 * on their choices are rounded to quarters. SelectValues only holds preset times in fields, and
 * SetSelectValues copies them into whichever pickers exist, which setup does once more at its end.
 * The getters read the active pair and return zero when it has not been built.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.Model;
using LanvoLixApp.Utilities;
using Syncfusion.Maui.Picker;

namespace LanvoLix.UIComponents;

public class TimeSelectorBeginTimeEndTime : ContentView
{
    /// <summary>
    /// Declared non-null but left null unless CreateTimePickerRange runs; the null checks in
    /// SetSelectValues and the getters depend on that.
    /// </summary>
    private TimePicker startTime = null!;
    private TimePicker endTime = null!;
    private SfTimePicker startTimeInterval;
    private SfTimePicker endTimeInterval;
    private Label startTimeLabel;
    private Label endTimeLabel;
    private string timeFormat;
    private bool _initialized = false;
    private Organisation? org;
    /// <summary>
    /// DateTime.MinValue means no preset has been given; SetSelectValues does nothing until both
    /// are set.
    /// </summary>
    private DateTime selectedDateTimeStart = DateTime.MinValue;
    private DateTime selectedDateTimeEnd = DateTime.MinValue;

    public TimeSelectorBeginTimeEndTime()
    {
        this.Loaded += OnLoaded;
        ThemeHelper.ApplyThemeColors(this.Content);
    }

    private async void OnLoaded(object sender, EventArgs e)
    {
        // Loaded can fire again when the view re-enters the tree; the flag keeps the pickers from
        // being rebuilt and the handlers from being added twice.
        if (_initialized)
            return;
        _initialized = true;
        await SetupPageUI();
        // Colors are applied again because Content is only built during setup.
        ThemeHelper.ApplyThemeColors(this.Content);
    }

    private async Task SetupPageUI()
    {
        // Stored before any picker is built, because the default times and Is15MinIntervalEnabled
        // read this.org.
        var org = await ServiceHelper.GetService<OrganisationContext>().GetAsync();
        this.org = org;

        // use sftimepicker in android
        if (Is15MinIntervalEnabled() && DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            CreateSfTimePickerRange();
        }
        else
        {
            CreateTimePickerRange();
            
            // setup event to round the value up to the nearest 15 minutes on iOS
            if (Is15MinIntervalEnabled() && DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                // On iOS the standard picker has no minute step, so each choice is rounded to the
                // nearest quarter: 10:07 becomes 10:00 and 10:08 becomes 10:15. After 23:52 it stays
                // at 23:45, as the picker takes no 24:00.
                startTime.TimeSelected += (s, e) =>
                {
                    var rounded15 = TimeSpan.FromMinutes(Math.Min(Math.Round(e.NewTime.Value.TotalMinutes / 15.0) * 15.0, 23 * 60 + 45));
                    // Setting Time can raise TimeSelected again, but a quarter-hour value rounds
                    // to itself, so the second pass changes nothing.
                    startTime.Time = rounded15;
                };
                endTime.TimeSelected += (s, e) =>
                {
                    var rounded15 = TimeSpan.FromMinutes(Math.Min(Math.Round(e.NewTime.Value.TotalMinutes / 15.0) * 15.0, 23 * 60 + 45));
                    endTime.Time = rounded15;
                };
            }
        }

        // Applies a preset given through SelectValues before the pickers existed.
        SetSelectValues();
    }

    private void CreateTimePickerRange()
    {
        this.startTime = new TimePicker
        {
            Time = GetDefaultStartTime(),
            BackgroundColor = Colors.White,
            TextColor = Colors.Black,
        };
        this.endTime = new TimePicker
        {
            Time = GetDefaultEndTime(),
            BackgroundColor = Colors.White,
            TextColor = Colors.Black,
        };

        var stackLayout = new StackLayout();
        stackLayout.Children.Add(new Label
        {
            HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterStartTime"), TextColor = Colors.Black
        });
        stackLayout.Children.Add(startTime);

        stackLayout.Children.Add(new Label
        {
            HorizontalTextAlignment = TextAlignment.Start, Text = L10n.Localize("EnterEndTime"), TextColor = Colors.Black
        });
        stackLayout.Children.Add(endTime);

        Content = stackLayout;
    }

    private void CreateSfTimePickerRange()
    {
        this.startTimeInterval = CreateSfTimePicker(GetDefaultStartTime());
        this.endTimeInterval = CreateSfTimePicker(GetDefaultEndTime());
        this.startTimeInterval.SelectionChanged += StartTimeInterval_SelectionChanged;
        this.endTimeInterval.SelectionChanged += EndTimeInterval_SelectionChanged;
        
        var devLocale = L10n.Locale().Substring(0, 2);
        // Dutch locales get 24-hour text such as 14:30 and all others get 12-hour text such as
        // 2:30 PM; the dialog pickers themselves use H_mm either way.
        this.timeFormat = devLocale == "nl" ? "HH:mm" : "h:mm tt";
        
        this.startTimeLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Start, 
            Text = this.startTimeInterval.SelectedTime == null ? "" : DateTime.Today.Add(this.startTimeInterval.SelectedTime.GetValueOrDefault()).ToString(this.timeFormat),
            TextColor = Colors.Black
        };
        this.endTimeLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Start, 
            Text = this.endTimeInterval.SelectedTime == null ? "" : DateTime.Today.Add(this.endTimeInterval.SelectedTime.GetValueOrDefault()).ToString(this.timeFormat),
            TextColor = Colors.Black
        };

        var buttonStartTime = new Button()
        {
            Text = L10n.Localize("EnterStartTime"),
            Style = (Style)Application.Current.Resources["ButtonStyle"]
        };
        var buttonEndTime = new Button()
        {
            Text = L10n.Localize("EnterEndTime"),
            Style = (Style)Application.Current.Resources["ButtonStyle"]
        };

        buttonStartTime.Clicked += StartTimePickerButton_Clicked;
        buttonEndTime.Clicked += EndTimePickerButton_Clicked;

        var stack = new StackLayout
        {
            Children =
            {
                buttonStartTime,
                startTimeLabel,
                buttonEndTime,
                endTimeLabel
            }
        };
        Content = stack;
    }

    private SfTimePicker CreateSfTimePicker(TimeSpan selectedTime)
    {
        // MinuteInterval limits the minute column to quarter hours; in Dialog mode the buttons
        // open the picker through IsOpen, and the picker itself is not added to the layout.
        var sfTimePicker = new SfTimePicker()
        {
            Format = PickerTimeFormat.H_mm,
            MinuteInterval = 15,
            SelectedTime = selectedTime,
            Mode = PickerMode.Dialog,
            SelectionView = new PickerSelectionView() { Background = Colors.White },
            SelectedTextStyle = new PickerTextStyle() { TextColor = Color.FromArgb("#2b3c62") },
            WidthRequest = 300,
            HeightRequest = 50
        };
        
        return sfTimePicker;
    }

    private void StartTimeInterval_SelectionChanged(object? sender, TimePickerSelectionChangedEventArgs e)
    {
        // A null selection leaves the label showing the previous time.
        if (e.NewValue != null)
        {
            TimeSpan newTime = ((TimeSpan)e.NewValue);
            this.startTimeLabel.Text = DateTime.Today.Add(newTime).ToString(this.timeFormat);
        }
    }

    private void EndTimeInterval_SelectionChanged(object? sender, TimePickerSelectionChangedEventArgs e)
    {
        if (e.NewValue != null)
        {
            TimeSpan newTime = ((TimeSpan)e.NewValue);
            this.endTimeLabel.Text = DateTime.Today.Add(newTime).ToString(this.timeFormat);
        }
    }

    private void StartTimePickerButton_Clicked(object? sender, EventArgs e)
    {
        this.startTimeInterval.IsOpen = true;
    }

    private void EndTimePickerButton_Clicked(object? sender, EventArgs e)
    {
        this.endTimeInterval.IsOpen = true;
    }

    /// <summary>
    /// A stored value is cut to hours, minutes and seconds, so "1.02:30" gives 02:30. Text that
    /// fails to parse gives 00:00, since TryParse then leaves zero. Before setup org is null and
    /// 09:00 is used.
    /// </summary>
    private TimeSpan GetDefaultStartTime()
    {
        if (!string.IsNullOrEmpty(this.org?.DefaultStartTimeApp))
        {
            TimeSpan.TryParse(this.org?.DefaultStartTimeApp, out TimeSpan result);
            return new TimeSpan(result.Hours, result.Minutes, result.Seconds);
        }
        return new TimeSpan(9, 0, 0);
    }

    /// <summary>
    /// Follows the same rules as the start default, with 12:00 when the organisation gives no
    /// value.
    /// </summary>
    private TimeSpan GetDefaultEndTime()
    {
        if (!string.IsNullOrEmpty(this.org?.DefaultEndTimeApp))
        {
            TimeSpan.TryParse(this.org?.DefaultEndTimeApp, out TimeSpan result);
            return new TimeSpan(result.Hours, result.Minutes, result.Seconds);
        }
        return new TimeSpan(12, 0, 0);
    }

    /// <summary>
    /// Only stores the values; SetSelectValues must follow to push them into the pickers.
    /// </summary>
    public void SelectValues(DateTime start, DateTime end)
    {
        selectedDateTimeStart = start;
        selectedDateTimeEnd = end;
    }

    public void SetSelectValues()
    {
        // Both values are needed. Only hour and minute are copied, so 08:30:45 on any date becomes
        // 08:30.
        if(selectedDateTimeStart == DateTime.MinValue || selectedDateTimeEnd == DateTime.MinValue)
            return;
        
        if (Is15MinIntervalEnabled() && DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            // Before setup the pickers don't exist yet, so the values stay held until SetupPageUI
            // calls this again.
            if (this.startTimeInterval == null || this.endTimeInterval == null)
                return;
            this.startTimeInterval.SelectedTime = new TimeSpan(selectedDateTimeStart.Hour, selectedDateTimeStart.Minute, 0);
            this.endTimeInterval.SelectedTime = new TimeSpan(selectedDateTimeEnd.Hour, selectedDateTimeEnd.Minute, 0);
            return;
        }
        
        if (this.startTime == null || this.endTime == null)
            return;
        this.startTime.Time = new TimeSpan(selectedDateTimeStart.Hour, selectedDateTimeStart.Minute, 0);
        this.endTime.Time = new TimeSpan(selectedDateTimeEnd.Hour, selectedDateTimeEnd.Minute, 0);
    }

    public TimeSpan GetSelectedStartTime()
    {
        // The mode is checked again here, so the getter reads the pair that setup built only while
        // the preference is unchanged; a pair that was never built gives zero.
        if (Is15MinIntervalEnabled() && DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            if (this.startTimeInterval != null)
            {
                // No selection gives TimeSpan.Zero.
                return this.startTimeInterval.SelectedTime.GetValueOrDefault();
            }
        }
        else
        {
            if (this.startTime != null)
            {
                return this.startTime.Time ?? TimeSpan.Zero;
            }
        }
        return TimeSpan.Zero;
    }

    public TimeSpan GetSelectedEndTime()
    {
        if (Is15MinIntervalEnabled() && DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            if (this.endTimeInterval != null)
            {
                return this.endTimeInterval.SelectedTime.GetValueOrDefault();
            }
        }
        else
        {
            if (this.endTime != null)
            {
                return this.endTime.Time ?? TimeSpan.Zero;
            }
        }
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Either a "15MinInterval" preference or the organisation flag turns the interval on; before
    /// setup org is null, so only the preference counts.
    /// </summary>
    private bool Is15MinIntervalEnabled()
    {
        string? timeIntervalMode = null;
        if (Preferences.Default.ContainsKey("TimeIntervalMode"))
        {
            timeIntervalMode = Preferences.Default.Get<string>("TimeIntervalMode", "");
        }

        return timeIntervalMode == "15MinInterval" || (org != null && org.Select15MinInterval);
    }
}
