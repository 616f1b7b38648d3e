namespace LanvoLixApp.UserSettings;

/// <summary>
/// Values of the "FilterMode" preference: typing and filtering in the pickers on or off.
/// </summary>
public enum FilterModes
{
    FilterEnabled,
    FilterDisabled
}
