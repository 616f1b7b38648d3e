using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.Services;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;

namespace LanvoLixApp.Views;

public partial class ListMaterialEntriesPage : LanvoLixBasePage
{
    public ListMaterialEntriesPage()
    {
        // InitializeComponent builds the XAML, whose Clicked handler names must exist on this
        // class.
        InitializeComponent();
    }
}
