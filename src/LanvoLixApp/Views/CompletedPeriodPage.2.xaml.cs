using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.DataSource.Extensions;
using Syncfusion.Maui.Picker;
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
        /// Builds the completed-periods page; the XAML components must exist before platform
        /// styling runs, since the styling step comes after them.
        /// </summary>
        public CompletedPeriodPage()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the controls it styles are already created.
            SetupDevicePlatformStyling();

        }

        #endregion

    }
}
