/*
 * Shows the page that confirms a completed try-out sign-up. It adjusts the header and button
 * layout to the device, and on Next switches the shell's menu to the hours entry screen.
 */
using System;
using System.Linq;
using LanvoLix;
using SolroLia.Models;
using LanvoLixApp.Model;
using Microsoft.Maui.Devices;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;

namespace LanvoLixApp.Views;

public partial class TryOutSignUpCompleted : LanvoLixBasePage
{
	public TryOutSignUpCompleted()
	{
		InitializeComponent();
        // On small screens the header image is hidden to leave room for the rest of the page.
        if (Utilities.Utilities.IsASmallDevice())
            this.HeaderImage.IsVisible = false;

        // Larger iOS devices get 30 units of extra bottom margin on the Next button.
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS && !Utilities.Utilities.IsASmallDevice())
            this.ButtonNext.Margin = new Thickness(6, 6, 6, 30);

        BindingContext = new TryOutSignUpCompletedViewModel();
    }

    private async void NextButton_Clicked(object sender, EventArgs e)
    {
        // Only the first window's page is used, and if it is not an AppShell the click does
        // nothing.
        AppShell flyoutPage = Application.Current?.Windows.FirstOrDefault()?.Page as AppShell;
        if (flyoutPage != null)
            await flyoutPage.ShowMenuItem(MenuItemType.AddHours, true);
    }
}
