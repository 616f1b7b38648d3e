/*
 * Holds shared static helpers: a screen-size test used to adapt layouts, a whitespace-stripping
 * string extension, and a localised weekday name for a date value.
 */
using Microsoft.Maui.Devices;
using LanvoLix;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace LanvoLixApp.Utilities;

public static class Utilities
{
    /// <summary>
    /// Pixel thresholds for the small-device test. Both width and height must be within them, so a
    /// display reported as 1280 wide and 768 high is not small.
    /// </summary>
    private const int smallWightResolution= 768;
    private const int smallHeightResolution = 1280;

    public static bool IsASmallDevice()
    {
        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        var width = mainDisplayInfo.Width;
        var height = mainDisplayInfo.Height;
        return (width <= smallWightResolution && height <= smallHeightResolution);
    }

    /// <summary>
    /// Drops every character that Char.IsWhiteSpace accepts, including tabs and line breaks, so "a
    /// b\tc" becomes "abc". A null input throws.
    /// </summary>
    public static string RemoveWhitespace(this string input)
    {
        return new string(input.ToCharArray()
            .Where(c => !Char.IsWhiteSpace(c))
            .ToArray());
    }

    /// <summary>
    /// The date arrives as an object, which may be a database null. It is turned into text and
    /// parsed again with the current culture. Text that cannot be parsed gives an empty string
    /// rather than an exception.
    /// </summary>
    public static string GetWeekdayFromDate(object date)
    {
        if (date == null || date == DBNull.Value)
            return string.Empty;

        if (!DateTime.TryParse(date.ToString(), out DateTime dateValue))
            return string.Empty;

        DayOfWeek dayOfWeek = dateValue.DayOfWeek;

        // Each weekday maps to its own localisation key, so the returned name follows the app's
        // language.
        switch (dayOfWeek)
        {
            case DayOfWeek.Sunday:
                return L10n.Localize("WeekdaySunday");
            case DayOfWeek.Monday:
                return L10n.Localize("WeekdayMonday");
            case DayOfWeek.Tuesday:
                return L10n.Localize("WeekdayTuesday");
            case DayOfWeek.Wednesday:
                return L10n.Localize("WeekdayWednesday");
            case DayOfWeek.Thursday:
                return L10n.Localize("WeekdayThursday");
            case DayOfWeek.Friday:
                return L10n.Localize("WeekdayFriday");
            case DayOfWeek.Saturday:
                return L10n.Localize("WeekdaySaturday");
            default:
                return string.Empty;
        }
    }
}
