/*
 * An organisation's settings as plain properties with no logic, so bools start false and strings
 * null until set. Nothing here combines, validates or gives defaults to any of them; each screen
 * that reads a setting decides what it means there.
 */
namespace LanvoLixApp.Model;

/// <summary>
/// The organisation's settings, as GET Organisation/{id} returns them.
/// </summary>
public class Organisation
{
    public bool ActivityEntryRequired { get; set; }
    public bool AllowUsersToAddProjects { get; set; }
    /// <summary>
    /// The default break, start and end times are kept as text in whatever form they arrive;
    /// nothing in this class parses or checks them, so any reader must handle text that fails to
    /// parse.
    /// </summary>
    public string DefaultBreakTime { get; set; }
    public string DefaultStartTimeApp { get; set; }
    public string DefaultEndTimeApp { get; set; }
    public bool DemoOrganisation { get; set; }
    public bool DisallowFutureTimeEntries { get; set; }
    public bool DisplayFirstActivityAsDefault { get; set; }
    public bool HideBreakTimeRegistration { get; set; }
    public bool HideCompletePeriodsFeature { get; set; }
    public bool HideEntryOfMinutes { get; set; }
    public bool HideEntryOfTravelTime { get; set; }
    public bool HideExpensesFeature { get; set; }
    public bool HideLeaveOfAbsenceFeature { get; set; }
    public bool HideLocationSelection { get; set; }
    public bool HideMaterialsFeature { get; set; }
    public bool HideTimeTrackingCode { get; set; }
    public bool HourlyRatesEnabled { get; set; }
    public bool LinkMaterialEntriesToActivity { get; set; }
    public bool OnlyOrgAdminManageProject { get; set; }
    public bool OverlappingTimeEntriesNotAllowed { get; set; }
    public bool RequireComment { get; set; }
    public bool Select15MinInterval { get; set; }
    public bool SpecifyCostsPerMaterialEntry { get; set; }
    public bool StartEndTimeOnHomePageAndApp { get; set; }
    public bool SubprojectsEnabled { get; set; }
    public bool UsersCanDownloadCostOverview { get; set; }
}
