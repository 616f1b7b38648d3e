/*
 * Splash page whose only work is loading its XAML layout.
 */
namespace SolroLia.Views
{
    public partial class SplashScreen : global::Microsoft.Maui.Controls.ContentPage
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
