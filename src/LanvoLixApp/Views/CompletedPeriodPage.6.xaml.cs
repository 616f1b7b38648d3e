using LanvoLixApp.Model;

namespace LanvoLixApp.Views;

public partial class CompletedPeriodPage : UIComponents.LanvoLixBasePage
{
}
