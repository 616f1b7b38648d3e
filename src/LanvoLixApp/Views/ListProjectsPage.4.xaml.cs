using LanvoLixApp.UIComponents;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Behaviors;
using LanvoLixApp.ViewModels;
using LanvoLixApp.Interfaces.Services;
using LanvoLixApp.Extensions;
using LanvoLix.Models;
using LanvoLixApp.Svc;
using LanvoLix.Infrastructure;
using Microsoft.Maui.Controls.Shapes;
using LanvoLixApp.Resources.Localization;

namespace LanvoLixApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ListProjectsPage : LanvoLixBasePage
{
    /// <summary>
    /// Built once and shared; each item shows only its ActivityName.
    /// </summary>
    private static readonly DataTemplate ActivityNameTemplate = new DataTemplate(() =>
    {
        var activityNameLabel = new Label();
        activityNameLabel.SetBinding(Label.TextProperty, nameof(ApiActivityInfo.ActivityName));
        return activityNameLabel;
    });

    public ListProjectsPage()
    {
        InitializeComponent();
        ViewModel = this.ConfigureForViewModel<ListProjectsPageVM>();
		// The page is its own binding context, so XAML reaches the view model through ViewModel.
		BindingContext = this;
        if (ResList != null)
        {
            // Pull-to-refresh reruns the command that loads the list on appearing.
            ResList.PullToRefreshCommand = ViewModel.OnAppearingCommand;
        }

        if (MyDialogBox != null)
        {
            MyDialogBox.PropertyChanged += (sender, args) =>
            {
                // Runs on every IsOpen change, whether the dialog opens or closes.
                if (args.PropertyName == nameof(MyDialogBox.IsOpen))
                {
                    CloseModalDialog();
                }
            };
        }



        if (DialogView != null)
        {
            DialogView.Closed += (sender, path) =>
            {
                CloseModalDialog();
            };
        }
    }

    private void AddActBtn_Clicked(object sender, EventArgs e)
    {

    }

    void OnScanQrCodeClicked(object sender, EventArgs e)
    {
    }
}
