namespace LanvoLix
{
    /// <summary>
    /// Names of the stored preferences and their values; used through nameof only.
    /// </summary>
    public enum Keys
    {
        TimeEntryMode,
        FilterMode,
        ProjectFilterMode,
        LocationTrackingMode,
        OnLocation
    }
}
