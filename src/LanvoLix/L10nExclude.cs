namespace LanvoLix
{
    /// <summary>
    /// Resource keys that are looked up through nameof only.
    /// </summary>
    public enum L10nExclude
    {
        ValidateStartEndTime,
        ValidateStartEndTimeCannotOverlap
    }
}
