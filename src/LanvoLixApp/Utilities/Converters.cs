using System.Globalization;

namespace LanvoLixApp.Utilities;

/// <summary>True when the bound text is not empty, so an empty field leaves no line.</summary>
public class TextToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => !string.IsNullOrEmpty(value?.ToString());

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>Shows a user name only where there is one.</summary>
public class DisplayUserNameConverter : TextToBoolConverter
{
}

/// <summary>Shows costs only where an amount was given.</summary>
public class DisplayCostsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value != null && System.Convert.ToDecimal(value, culture) != 0;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>The background of a selected row.</summary>
public class BoolToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? Color.FromArgb("#FFB5BE21") : Colors.Transparent;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>A leave request's Status code: 0 open, 1 approved, 2 rejected; true when approved.</summary>
public class StatusToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is int status && status == 1;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

/// <summary>The app resource "L10n": the converter parameter is the resource key.</summary>
public class L10nConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => LanvoLix.L10n.Localize(parameter?.ToString() ?? string.Empty);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}
