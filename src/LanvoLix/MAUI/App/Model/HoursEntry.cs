/*
 * Models one booked block of work time with its project, activity, rate and location references,
 * and derives display text from those fields. The Formatted properties and LocationAddress are
 * recomputed on every read from the stored values. Several of them call L10n.Localize, so their
 * wording follows the current culture. The two location fields hold JSON that LocationAddress
 * parses into UserLocation objects.
 */
using Newtonsoft.Json;
using LanvoLix.MAUI.App.Model;

namespace LanvoLix;

public class HoursEntry
{
    /// <summary>
    /// DateTime.Today carries a zero time part, so a new entry is dated today at midnight unless
    /// Date is set.
    /// </summary>
    private DateTime _date = DateTime.Today;

    public Guid Id { get; set; }
    public string? ApplicationUserId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid? ParentProjectId { get; set; }
    public string? ProjectName { get; set; }
    public string? ParentProjectName { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid? HourlyRateId { get; set; }
    public string? HourlyRateName { get; set; }
    public string? ActivityName { get; set; }
    public bool? IsLeaveActivity { get; set; }
    public string? FormattedActivity
    {
        get
        {
            // Non-empty parts are joined in the order activity, code, location; for example
            // "Design", no code and "Site" give "Design - Site", and all three empty gives null.
            List<string> activities = [];
            if (!string.IsNullOrEmpty(ActivityName))
                activities.Add(ActivityName);
            if (!string.IsNullOrEmpty(TimeTrackingCode))
                activities.Add(TimeTrackingCode);
            if (!string.IsNullOrEmpty(LocationName))
                activities.Add(LocationName);

            return activities.Any() ? string.Join(" - ", activities) : null;
        }
    }

    public int? Hours { get; set; }
    public int? Minutes { get; set; }

    public string? FormattedDate
    {
        get { return Date.ToShortDateString() + " "; }
    }

    public string? FormattedTimeAmount
    {
        // Zum Beispiel: 05:00
        get
        {
            // A missing part stays "00" and a present one is left-padded to two digits, so Hours 5
            // and Minutes 7 give "05:07"; a value of 100 or more keeps all its digits.
            string hoursString = "00";
            if (Hours != null)
            {
                hoursString = Hours.ToString();
                hoursString = hoursString?.PadLeft(2, '0');
            }
            string minutesString = "00";
            if (Minutes != null)
            {
                minutesString = Minutes.ToString();
                minutesString = minutesString?.PadLeft(2, '0');
            }
            return hoursString + ":" + minutesString;
        }
    }

    public string? FormattedStartEndTime
    {
        get
        {
            // Both times are required; otherwise the result is null. With both set, the result
            // reads like "08:00 To 12:00 ", with the localized word for To and a trailing space.
            if ((StartTime != null) && (EndTime != null))
            {
                return StartTime.Value.ToShortTimeString() + " " + L10n.Localize("To") + " " + EndTime.Value.ToShortTimeString() + " ";
            }
            return null;
        }
    }

    public string? LocationAddress
    {
        get
        {
            // With both locations stored, a shared address is returned once and differing ones as
            // "start - end"; with only one stored, that one's address is returned.
            if (!string.IsNullOrEmpty(LocationStartTime) && !string.IsNullOrEmpty(LocationEndTime))
            {
                var locationStart = JsonConvert.DeserializeObject<UserLocation>(LocationStartTime);
                var locationEnd = JsonConvert.DeserializeObject<UserLocation>(LocationEndTime);

                if (locationStart.Address == locationEnd.Address)
                    return locationStart.Address;
                else
                    return locationStart.Address + " - " + locationEnd.Address;
            }

            if (!string.IsNullOrEmpty(LocationStartTime))
                return JsonConvert.DeserializeObject<UserLocation>(LocationStartTime).Address;
            if (!string.IsNullOrEmpty(LocationEndTime))
                return JsonConvert.DeserializeObject<UserLocation>(LocationEndTime).Address;

            return null;
        }
    }

    public string? FormattedBreakTime
    {
        get
        {
            // Only a positive break is shown: 30 gives "30m " followed by the localized word for
            // Break, while null or 0 gives null.
            if (BreakTime != null && BreakTime > 0)
                return BreakTime.ToString() + "m " + L10n.Localize("Break");
            return null;
        }
    }

    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool Travel { get; set; }
    public string? TravelText
    {
        get
        {
            if (Travel)
                return L10n.Localize("TravelTimeListItem");
            return null;
        }
    }

    public DateTime Date
    {
        get => _date;
        set => _date = value;
    }

    public DateTime EntryCreated { get; set; }

    public string? Comment { get; set; }
    public string? TimeZone { get; set; }
    public long UtcTimeOffSet { get; set; }
    public int? BreakTime { get; set; }
    public Guid? TimeTrackingCodeId { get; set; }
    public string? TimeTrackingCode { get; set; }

    public Guid? LocationId { get; set; }
    public string? LocationName { get; set; }
    public string? LocationStartTime { get; set; }
    public string? LocationEndTime { get; set; }
}
