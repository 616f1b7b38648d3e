using Microsoft.Maui.Controls;
using LanvoLix.Infrastructure.Validators;
using LanvoLix.Models;
using LanvoLixApp.Model;
using LanvoLixApp.Services;
using LanvoLixApp.Services.Interfaces;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : LanvoLixBasePage
{
    /// <summary>
    /// Builds the page from its XAML; InitializeComponent must run before any named element is
    /// used.
    /// </summary>
    public ApprovedPeriodPage()
    {
        InitializeComponent();
    }
}
