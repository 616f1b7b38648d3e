/*
 * Shows a confirmation page after a user is invited. The constructor adapts the layout to platform
 * and device size, turns the invited role into a localized label, and fills the title and message
 * from the invite info. When the page appears and no user is logged in, the first window's page is
 * replaced by a new AppShell unless it already is one. The buttons either go to the invite route
 * again or ask the shell to show the AddHours menu item.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using LanvoLix;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using SolroLia.Models;
using System;
using System.ComponentModel;
using System.Linq;

namespace SolroLia.Views;

[DesignTimeVisible(false)]
public partial class InviteUserCompletedPage : LanvoLixBasePage
{
    public InviteUserCompletedPage(UserInvitedInfo userInvitedInfo)
    {
        InitializeComponent();

        if (Device.RuntimePlatform == Device.iOS && Utilities.IsASmallDevice() == false)
        {
            BackButton.Margin = new Thickness(6, 6, 6, 30);
        }

        if (Utilities.IsASmallDevice())
        {
            HeaderImage.IsVisible = false;
        }

        // A role other than "Admin" or "User" leaves this empty, so the message shows a blank
        // role.
        string role = "";
        switch (userInvitedInfo.Role)
        {
            case "Admin":
                role = L10n.Localize("InviteUserRoleAdmin");
                break;
            case "User":
                role = L10n.Localize("InviteUserRoleUser");
                break;
        }

        LabelTitle.Text = userInvitedInfo.Organisation;
        // The localized format string gets the email as {0} and the role text as {1}.
        Message.Text = string.Format(L10n.Localize("InviteUserCompleted"), userInvitedInfo.Email, role);

       BindingContext = new InviteUserCompletedViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (await LoginManager.IsLoggedInAsync() == false)
        {
            // This is true when there is no application, no window, no page, or a page that is not
            // an AppShell.
            if (Application.Current?.Windows.FirstOrDefault()?.Page == null || Application.Current?.Windows.FirstOrDefault()?.Page.GetType() != typeof(AppShell))
            {
                Application.Current.Windows.FirstOrDefault().Page = new AppShell();
            }
        }
    }

    async void ButtonInviteOtherUser_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("inviteuserpage");
    }

    async void ButtonGoBack_Clicked(object sender, EventArgs e)
    {
        // If the first window's page is not an AppShell, the click does nothing.
        if (Application.Current?.Windows.FirstOrDefault()?.Page is AppShell appShell)
        {
            await appShell.ShowMenuItem(MenuItemType.AddHours, false);
        }
    }

    private void Button_Clicked_2(object sender, EventArgs e)
    {

    }
}
