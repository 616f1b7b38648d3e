using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using LanvoLix.Models;
using LanvoLixApp.Model;
using LanvoLixApp.Services;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;


namespace LanvoLixApp.Views
{
    public partial class CompletedPeriodPage : LanvoLixBasePage
    {


        #region Initialization and Lifecycle


        /// <summary>
        /// Builds the completed-periods page in code; the list's selection binds to the view model.
        /// </summary>
        public CompletedPeriodPage()
        {
            InitializeComponent();

            BindingContext = new CompletedPeriodViewModel();

        }

        #endregion

    }
}
