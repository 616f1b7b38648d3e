namespace LanvoLixApp.Model;

/// <summary>
/// Whether an hour entry may still be changed; an entry on a day of an approved period is approved and locked.
/// </summary>
public enum HourEntryAuthorizationStatus
{
    Open,
    Approved
}

public static class HourEntryAuthorization
{
    public static bool IsSubmitted(HourEntryAuthorizationStatus status) => status != HourEntryAuthorizationStatus.Open;

    public static bool IsApproved(HourEntryAuthorizationStatus status) => status == HourEntryAuthorizationStatus.Approved;
}
