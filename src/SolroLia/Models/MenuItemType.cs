/*
 * Enumerates the menu targets, including try-out sign-up steps, leave requests and approval,
 * travel and expense entries and a costs overview. Members get values by position from zero, so
 * inserting one shifts the value of every later member.
 */
using System.ComponentModel.DataAnnotations;

namespace SolroLia.Models
{
    public enum MenuItemType
    {
        Browse,
        About,
        LogOff,
        AddHours,
        AddMaterials,
        None,
        Home,
        Timer,
        Settings,
        Login,
        WebSite,
        InviteUser,
        ManageProjects,
        Reports,
        TryOut,
        TryOutNext,
        TryOutDefineProjects,
        TryOutSignUpCompleted,
        Demo,
        FreeSignUp,
        ApproveHours,
        PrivacyPolicy,
        RequestLeave,
        ApproveLeave,
        AddTravelDistanceEntry,
        AddExpenseEntry,
        MarkPeriodAsCompleted,
        CostsOverview
    }
}
