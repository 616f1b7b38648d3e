// Stand-in for Syncfusion.Maui.Picker's SfTimePicker: a time picker view whose SelectedTime raises SelectionChanged.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.Picker;

public class SfTimePicker : View
{
    public static readonly BindableProperty SelectedTimeProperty = BindableProperty.Create(
        nameof(SelectedTime), typeof(TimeSpan?), typeof(SfTimePicker), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfTimePicker)b).SelectionChanged?.Invoke(b,
            new TimePickerSelectionChangedEventArgs { OldValue = (TimeSpan?)o, NewValue = (TimeSpan?)n }));

    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
        nameof(IsOpen), typeof(bool), typeof(SfTimePicker), false, BindingMode.TwoWay);

    public event EventHandler<TimePickerSelectionChangedEventArgs> SelectionChanged;

    public TimeSpan? SelectedTime
    {
        get => (TimeSpan?)GetValue(SelectedTimeProperty);
        set => SetValue(SelectedTimeProperty, value);
    }

    /// <summary>True while the picker (a dialog in Dialog mode) is shown.</summary>
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public PickerTimeFormat Format { get; set; }

    public int MinuteInterval { get; set; } = 1;

    public PickerMode Mode { get; set; }

    public PickerSelectionView SelectionView { get; set; } = new PickerSelectionView();

    public PickerTextStyle SelectedTextStyle { get; set; } = new PickerTextStyle();
}

public class TimePickerSelectionChangedEventArgs : EventArgs
{
    public TimeSpan? NewValue { get; init; }

    public TimeSpan? OldValue { get; init; }
}

/// <summary>
/// Offers one format in this stub, where Syncfusion's PickerTimeFormat lists many hour, minute and
/// second layouts.
/// </summary>
public enum PickerTimeFormat
{
    H_mm,
}

public enum PickerMode
{
    Default,
    Dialog,
}

public class PickerSelectionView
{
    public Brush Background { get; set; }
}

public class PickerTextStyle
{
    public Color TextColor { get; set; }
}
