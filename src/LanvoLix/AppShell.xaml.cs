/*
 * Builds and keeps up to date the Shell flyout menu, switching between a logged-in menu and a
 * logged-out or demo menu. On first appearance it subscribes to Shell navigation and loads the
 * menu once, based on the login state and on the organisation read from OrganisationContext. After
 * each navigation it sets which entries are visible, using substrings of the route, the login
 * state, the organisation's feature flags and the user's role. Menu entries are created and later
 * found through a HomeMenuItem built from a MenuItemType, and lookups match on Title. Failures are
 * sent to Sentry and the logged-out menu is loaded instead, so the app stays usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using LanvoLix.Security;
using LanvoLix.Services;
using LanvoLixApp.Model;
using SolroLia.Models;
using SolroLia.Views;
using Syncfusion.Maui.DataSource.Extensions;
using Sentry;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System.Threading.Tasks;

namespace LanvoLix
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Set to true by HideMenuItems. While false, the logged-in navigation path hides the
        /// logged-out entries before it applies the logged-in visibility rules.
        /// </summary>
        private bool _isHideLogOutItems = false;
        /// <summary>
        /// Keeps OnShellNavigated from being subscribed more than once when OnAppearing runs
        /// repeatedly.
        /// </summary>
        private bool _navigatedHooked;

        /// <summary>
        /// Marks that the initial menu load has started in this session. It is reset to false only
        /// when that load throws.
        /// </summary>
        private bool _navLoaded = false;
        /// <summary>
        /// Holds the pending initial load so that OnAppearing does not start a second one while the
        /// first is still awaiting.
        /// </summary>
        private Task? _loadNavTask;

        /// <summary>
        /// Guards OnShellNavigated against re-entry across its awaits. A navigation that arrives
        /// while one is being handled is dropped, not queued.
        /// </summary>
        private bool _handlingNavigation = false;

        // Lazy org context
        private OrganisationContext? _orgCtx;
        /// <summary>
        /// Resolves the context on first use and caches it in _orgCtx. It throws if the platform
        /// application or the service is not available yet, so it must not be touched before MAUI
        /// has built the app.
        /// </summary>
        private OrganisationContext OrgCtx => _orgCtx ??=
            (IPlatformApplication.Current?.Services?.GetService<OrganisationContext>())
            ?? throw new InvalidOperationException("OrganisationContext not available. Ensure MAUI has created the window and the service is registered.");

        /// <summary>
        /// Used both to test the login state and to log off when the route contains "logoff".
        /// </summary>
        readonly LoginManager _loginManager;

        /// <summary>
        /// The routes registered here can be pushed by name but are not flyout entries. The flyout
        /// entries are built separately by LoadPages.
        /// </summary>
        public AppShell()
        {
            // InitializeComponent runs first so that the XAML-defined Shell exists before any menu
            // work is done.
            InitializeComponent();
            // Resolved from the static service provider because the Shell is created with a
            // parameterless constructor.
            _loginManager = MauiProgram.AppServices.GetRequiredService<LoginManager>();

            // Register routes
            Routing.RegisterRoute("twofactorlogin", typeof(TwoFactorLoginPage));
            Routing.RegisterRoute("tryoutnextpage", typeof(LanvoLixApp.Views.TryOutNextPage));
            Routing.RegisterRoute("tryoutdefineprojects", typeof(LanvoLixApp.Views.TryOutDefineProjects));
            Routing.RegisterRoute("tryoutsignupcompleted", typeof(LanvoLixApp.Views.TryOutSignUpCompleted));
            Routing.RegisterRoute("inviteuserpage", typeof(InviteUserPage));
            Routing.RegisterRoute("inviteusercompletedpage", typeof(InviteUserCompletedPage));
            Routing.RegisterRoute("managereceipts", typeof(LanvoLixApp.Views.ListExpenseEntryReceiptsPage));
            Routing.RegisterRoute("manageleave", typeof(LanvoLixApp.Views.ListLeaveDetailsPage));
        }

        /// <summary>
        /// Menu loading is deferred to OnAppearing rather than the constructor, because OrgCtx
        /// needs the platform services that exist once the window is up.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The event is hooked before the load starts, so navigations raised during loading are
            // already handled.
            if (!_navigatedHooked)
            {
                this.Navigated += OnShellNavigated;
                _navigatedHooked = true;
            }

            // Kick off once, fire-and-forget, but safely
            if (_loadNavTask == null)
                _loadNavTask = SafeLoadNavigationPages();
        }

        /// <summary>
        /// Wraps LoadNavigationPages so that the fire-and-forget call started from OnAppearing
        /// never throws an unobserved exception.
        /// </summary>
        private async Task SafeLoadNavigationPages()
        {
            try
            {
                // Run once per app session
                if (_navLoaded) return;
                // The flag is set before the await, so a second call made while the first is
                // pending returns at once.
                _navLoaded = true;

                await LoadNavigationPages();
            }
            catch (Exception ex)
            {
                // On failure the error is reported, the logged-out menu is shown, and the flag is
                // cleared so that a later OnAppearing may try again.
                SentrySdk.CaptureException(ex);
                // Fall back to logged-out menu so app still works
                LoadPages(GetAllLogOutMenuItems());
                _navLoaded = false; // allow retry on next OnAppearing if truly needed
            }
            finally
            {
                // Releases the pending-task slot once the load has finished, whatever the outcome.
                _loadNavTask = null;
            }
        }

        #region Private Methods

        /// <summary>
        /// Load the navigation menu.
        /// </summary>
        /// <returns>Task</returns>
        /// <exception cref="Exception">exception</exception>
        private async Task LoadNavigationPages()
        {
            // Three outcomes are possible. Logged out, or logged in with no stored organisation,
            // gives the logged-out menu. A demo organisation gives the logged-out menu with Demo
            // selected. Any other organisation sets the time entry default and gives the logged-in
            // menu.
            if (await _loginManager.IsLoggedInAsync())
            {
                Organisation? organisation = await OrgCtx.GetAsync();
                if (organisation == null)
                {
                    LoadPages(GetAllLogOutMenuItems());
                    return;
                }
                if (organisation.DemoOrganisation)
                {
                    // The demo account keeps its session and opens the demo menu.
                    LoadPages(GetAllLogOutMenuItems());
                    // Demo is selected after LoadPages because LoadPages rebuilds Items, and that
                    // would discard any earlier selection.
                    SetCurrentItem(MenuItemType.Demo);
                }
                else
                {
                    // Runs before the menu is built, so the home page finds a TimeEntryMode value
                    // when it is first created.
                    await SetHourEntryType();
                    LoadPages(GetAllLogInMenuItems());
                }
            }
            else
                LoadPages(GetAllLogOutMenuItems());
        }

        /// <summary>
        /// Set the value for the hour entry type on the Home Page that depends on the organisation settings.
        /// </summary>
        /// <returns>Task</returns>
        public async Task SetHourEntryType()
        {

            // Callers in this class reach here only after they have checked that the organisation
            // is not null.
            Organisation organisation = await OrgCtx.GetAsync();

            // Only a default is written: an existing TimeEntryMode, for example one chosen by the
            // user, is left as it is. An organisation with StartEndTimeOnHomePageAndApp gets begin
            // and end time entry; any other organisation gets hours and minutes.
            if (organisation.StartEndTimeOnHomePageAndApp)
            {
                if (!Preferences.Default.ContainsKey("TimeEntryMode"))
                    Preferences.Set("TimeEntryMode", "EnterBeginTimeEndTime");
            }
            else
            {
                if (!Preferences.Default.ContainsKey("TimeEntryMode"))
                    Preferences.Set("TimeEntryMode", "EnterHoursMinutes");
            }

        }

        /// <summary>
        /// Event triggered when the Shell navigation has been completed. 
        /// </summary>
        /// <param name="sender">structural information</param>
        /// <param name="e">event arguments</param>
        private async void OnShellNavigated(object sender, ShellNavigatedEventArgs e)
        {
            // The flag is set synchronously before the first await, so overlapping Navigated
            // events return here.
            if (_handlingNavigation) return;
            _handlingNavigation = true;

            try
            {
                // Safe read of current route
                var route = e?.Current?.Location?.OriginalString?.ToLower() ?? string.Empty;

                // Always handle logoff first
                if (route.Contains("logoff"))
                {
                    // Logoff is checked before the login state, so the menu falls back to the
                    // logged-out set even though the session was just active.
                    _loginManager.Logoff();
                    LoadPages(GetAllLogOutMenuItems());
                    return;
                }

                // iOS UI timing
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    await Task.Delay(100);

                // Shared flow
                if (await _loginManager.IsLoggedInAsync())
                {
                    // OrgCtx may be resolved here for the first time, which throws if the service
                    // is not available. The surrounding catch then loads the logged-out menu.
                    Organisation organisation = await OrgCtx.GetAsync();

                    if (organisation == null)
                    {
                        // First-run path: no org stored yet. Keep the menu minimal and bail.
                        LoadPages(GetAllLogOutMenuItems());
                        return;
                    }

                    if (organisation.DemoOrganisation)
                    {
                        // Demo organisations only adjust the menu on demo routes. On other routes
                        // the current visibility is left untouched.
                        if (route.Contains("demo"))
                        {
                            // Keep demo flows off Shell
                            ShowHideLogOutMenu(MenuItemType.Demo);
                        }
                    }
                    else
                    {
                        // All items are shown first, and each later step narrows them down, so the
                        // order of the calls that follow decides the result.
                        Items?.ForEach(x => x.IsVisible = true);
                        // The logged-out list shares ManageProjects, Reports, WebSite and LogOff
                        // with the logged-in list. Those four are hidden here and then set again
                        // by ShowHideLogInMenu.
                        if (_isHideLogOutItems == false) HideMenuItems(GetAllLogOutMenuItems());  // this is a fix for the bug that the menu items are not working on Android when the app is started.
                        HideMenuItem(MenuItemType.Home);

                        // ShowHideLogInMenu shows Timer and WebSite through its fallback branch.
                        // The two steps after it then hide WebSite outside settings and hide Timer
                        // outside timer routes.
                        await ShowHideLogInMenu();
                        ShowHideWebsite(route);

                        if (!route.Contains("timer"))
                            HideMenuItem(MenuItemType.Timer);
                    }
                }
                else
                {
                    // Logged out
                    Items?.ForEach(x => x.IsVisible = true);
                    // The logged-in entries are hidden first. ShowHideLogOutMenu then sets the
                    // shared entries (ManageProjects, Reports, WebSite, LogOff) again for the
                    // current page.
                    HideMenuItems(GetAllLogInMenuItems());

                    // The checks run in this order and the first match wins. For example,
                    // "twofactorlogin" contains "login" and so is treated as the Login page.
                    if (route.Contains("home"))
                        ShowHideLogOutMenu(MenuItemType.Home);
                    else if (route.Contains("login"))
                        ShowHideLogOutMenu(MenuItemType.Login);
                    else if (route.Contains("about"))
                        ShowHideLogOutMenu(MenuItemType.About);
                    else if (route.Contains("demo"))
                        ShowHideLogOutMenu(MenuItemType.Demo);
                    else if (route.Contains("website"))
                    {
                        ShowHideLogOutMenu(MenuItemType.About);
                        // The About menu state is set before the browser opens, so the flyout
                        // shows it when the user comes back.
                        await Launcher.OpenAsync("https://timesheet-maker.example");
                    }
                    else if (route.Contains("privacypolicy"))
                    {
                        ShowHideLogOutMenu(MenuItemType.About);
                        await LaunchPrivacyPolicyWebPage();
                    }
                    else if (route.Contains("freesignup"))
                        HideMenuItem(MenuItemType.About);

                    // FreeSignUp stays visible only while its own route is shown.
                    if (!route.Contains("freesignup"))
                        HideMenuItem(MenuItemType.FreeSignUp);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                // Any failure during menu adjustment falls back to the logged-out menu.
                LoadPages(GetAllLogOutMenuItems());
            }
            finally
            {
                // Clearing the flag in finally makes sure that a failed or early-returning
                // navigation does not block later ones.
                _handlingNavigation = false;
            }
        }


        /// <summary>
        /// Show or Hide the menu item website.
        /// </summary>
        /// <param name="route">current route</param>
        private void ShowHideWebsite(string route)
        {
            // Show or hide the menu item website
            if (route.Contains("settings"))
            {
                // WebSite is visible only on routes that contain "settings". On every other route
                // it is hidden.
                var website = Items.Where(i => i.Title == GetMenuItem(MenuItemType.WebSite).Title).FirstOrDefault();
                if (website != null)
                    website.IsVisible = true;
            }
            else
            {
                var website = Items.Where(i => i.Title == GetMenuItem(MenuItemType.WebSite).Title).FirstOrDefault();
                if (website != null)
                    website.IsVisible = false;
            }

        }

        /// <summary>
        /// Hide the menu item.
        /// </summary>
        /// <param name="menu">menu to hide</param>
        private void HideMenuItem(MenuItemType menu)
        {
            // Lookup is by Title. If no entry has that title, for example because it is not part
            // of the current menu set, nothing changes.
            var tempMenuItem = Items.Where(i => i.Title == GetMenuItem(menu).Title).FirstOrDefault();
            if (tempMenuItem != null)                
                    tempMenuItem.IsVisible = false;       
        }

        /// <summary>
        /// Show the menu item.
        /// </summary>
        /// <param name="menu">menu to show</param>
        public async Task ShowMenuItem(MenuItemType menu, bool isTryOut = false)
        {
            // In the try-out flow the whole menu is rebuilt from the current login and
            // organisation state before the entry is looked up.
            if (isTryOut)
            {
                await LoadNavigationPages();
            }
            var tempMenuItem = Items.Where(i => i.Title == GetMenuItem(menu).Title).FirstOrDefault();
            if (tempMenuItem != null)
            {
                tempMenuItem.IsVisible = true;
                // The matched entry is both shown and selected.
                CurrentItem = tempMenuItem;
            }
        }

        /// <summary>
        /// Set the current item based on the current page.
        /// </summary>
        /// <param name="currentItem">currentitem</param>
        private void SetCurrentItem(MenuItemType currentItem)
        {           
            // If no entry matches, CurrentItem is set to null.
            CurrentItem = Items?.Where(i => i.Title == GetMenuItem(currentItem).Title).FirstOrDefault();
        }

        /// <summary>
        /// Get the menu item based on the menu item type.
        /// </summary>
        /// <param name="menuItemType">menuitem type</param>
        /// <returns>HomeMenuitem</returns>
        private HomeMenuItem GetMenuItem(MenuItemType menuItemType)
        {
            // Only Id is set here. LoadPages builds each FlyoutItem's Title from this same call,
            // which is why title lookups elsewhere find the item created for the same
            // MenuItemType.
            return new HomeMenuItem()
            {
                Id = menuItemType
            };
        }

        /// <summary>
        /// Launch the privacy policy webpage depending on the language of the device. 
        /// </summary>
        /// <returns>Task</returns>
        private async Task LaunchPrivacyPolicyWebPage()
        {
            // The first two characters of the locale choose the page, for example "nl-NL" gives
            // "nl" and opens the Dutch page. Every other language opens the default page.
            if (L10n.Locale().Substring(0, 2) == "nl")
            {
                await Launcher.OpenAsync("https://timesheet-maker-nl.example/privacy-policy/");
            }
            else
            {
                await Launcher.OpenAsync("https://timesheet-maker.example/privacy-policy/");
            }
        }

        /// <summary>
        /// Load the pages to be used for the menu on the left menu
        /// </summary>
        public void LoadPages(List<SolroLia.Models.MenuItemType> menuItemTypes)
        {

            // Items is rebuilt from scratch on every call, so visibility and selection set earlier
            // are lost.
            Items.Clear();

            foreach (MenuItemType mt in menuItemTypes)
            {
                var menuItem = GetMenuItem(mt);

                // If a FlyoutItem with the same route already exists, skip re-adding
                var existingFlyoutItem = Items.OfType<FlyoutItem>()
                    .FirstOrDefault(fi => fi.Route == menuItem.Route);

                // Because Items was just cleared, this only skips a type whose route already
                // appeared earlier in the same list.
                if (existingFlyoutItem != null)
                    continue; // Route already present, skip reloading

                // Create new FlyoutItem if not existing
                var flyoutItem = new FlyoutItem
                {
                    Title = menuItem.Title,
                    Icon = menuItem.IconSource,
                    Route = menuItem.Route
                };

                // ApproveLeave, RequestLeave and Timer get tabbed content. Every other type gets a
                // single page from the menu item's data template.
                if (mt == MenuItemType.ApproveLeave)
                {
                    CreateApproveLeavePage(flyoutItem);
                }
                else if (mt == MenuItemType.RequestLeave)
                {
                    CreateRequestLeavePage(flyoutItem);
                }
                else if (mt == MenuItemType.Timer)
                {
                    CreateTimerPage(flyoutItem);
                }
                else
                {
                    flyoutItem.Items.Add(new ShellContent
                    {
                        Route = menuItem.Route,
                        Title = menuItem.Title,
                        ContentTemplate = menuItem.GetDataTemplate(mt),
                    });
                }

                // Items are added in list order, so the order of GetAllLogInMenuItems and
                // GetAllLogOutMenuItems is the order shown in the flyout.
                Items.Add(flyoutItem);
            }
        }

        /// <summary>
        /// Adds a tab with three leave pages: open requests, approved requests and the annual leave
        /// overview.
        /// </summary>
        private static void CreateRequestLeavePage(FlyoutItem flyoutItem)
        {
            Tab tab = new Tab
            {
                Title = L10n.Localize("RequestLeave")
            };
            tab.Items.Add(new ShellContent
            {
                Title = L10n.Localize("RequestLeave"),
                ContentTemplate = new DataTemplate(typeof(LanvoLixApp.Views.ListMyOpenLeaveRequestsPage)),
            });
            tab.Items.Add(new ShellContent
            {
                Title = L10n.Localize("ApprovedLeaveRequests"),
                ContentTemplate = new DataTemplate(typeof(LanvoLixApp.Views.ListMyApprovedLeaveRequestsPage)),
            });
            tab.Items.Add(new ShellContent
            {
                Title = L10n.Localize("Overview"),
                ContentTemplate = new DataTemplate(typeof(LanvoLixApp.Views.ListOverviewAnnualLeavePage)),
            });
            flyoutItem.Items.Add(tab);
        }

        private static void CreateTimerPage(FlyoutItem flyoutItem)
        {
            // Five timer pages, titled "Timer 1" to "Timer 5" after localisation.
            var len = 5; // No of Timer Pages
            var tab = new Tab();
            tab.Title = L10n.Localize("Timer");

            for (var i = 1; i <= len; i++)
            {
                // The loop variable is copied into current because the lambda runs later. Without
                // the copy, every page would see the value after the loop ended (6) instead of its
                // own number.
                var current = i;

                tab.Items.Add(new ShellContent
                {
                    Title = $"{L10n.Localize("Timer")} {i}",
                    ContentTemplate = new DataTemplate(() => new TimerPage(current))
                });
            }
            flyoutItem.Items.Add(tab);
        }

        /// <summary>
        /// Create the approve leave page and add it to the flyout item
        /// </summary>
        /// <param name="flyoutItem"></param>
        private static void CreateApproveLeavePage(FlyoutItem flyoutItem)
        {
            // Adds a tab with two pages: open leave requests and approved leave requests.
            Tab tab = new Tab
            {
                Title = L10n.Localize("OpenLeaveRequests")
            };
            tab.Items.Add(new ShellContent
            {
                Title = L10n.Localize("OpenLeaveRequests"),
                ContentTemplate = new DataTemplate(typeof(LanvoLixApp.Views.ListOpenLeaveRequestsPage)),
            });  
            tab.Items.Add(new ShellContent
            {
                Title = L10n.Localize("ApprovedLeaveRequests"),
                ContentTemplate = new DataTemplate(typeof(LanvoLixApp.Views.ListApprovedLeaveRequestsPage)),
            });
            flyoutItem.Items.Add(tab);
        }

        /// <summary>
        /// Show or hide the menu items for the login menu
        /// </summary>
        /// <exception cref="Exception">exception</exception>
        public async Task ShowHideLogInMenu()
        {
            // With no organisation stored, visibility is left unchanged.
            var org = await OrgCtx.GetAsync();
            if (org == null) return;

            bool userIsAdmin = false;
            bool userCanManageProjects = false;
            bool userIsInApprovalgroup = false;

            // The role checks call the network or secure storage only when there is internet
            // access. When offline all three stay false, so ManageProjects, InviteUser,
            // ApproveHours and ApproveLeave are hidden.
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                userIsAdmin = await UserIsAdmin();
                userCanManageProjects = await IsUserAllowedManageProjects();
                userIsInApprovalgroup = await IsInApprovalGroup();
            }

            // Each case ends with continue, which skips the fallback below. Types without a case
            // here (AddHours, Timer, WebSite, Settings, LogOff) fall through to it and are shown.
            foreach (MenuItemType menu in GetAllLogInMenuItems().ToList())
            {
                var shellItem = Items.Where(i => i.Title == GetMenuItem(menu).Title).FirstOrDefault();
                if (shellItem != null)
                {
                    switch (menu)
                    {
                        case MenuItemType.AddMaterials: shellItem.IsVisible = !org.HideMaterialsFeature; continue;
                        case MenuItemType.AddExpenseEntry: shellItem.IsVisible = !org.HideExpensesFeature; continue;
                        case MenuItemType.AddTravelDistanceEntry: shellItem.IsVisible = !org.HideExpensesFeature; continue;
                        case MenuItemType.MarkPeriodAsCompleted: shellItem.IsVisible = !org.HideCompletePeriodsFeature; continue;
                        // Both operands are already computed bools, so the non-short-circuit |
                        // gives the same result as ||.
                        case MenuItemType.ManageProjects: shellItem.IsVisible = (userIsAdmin | userCanManageProjects); continue;
                        case MenuItemType.InviteUser: shellItem.IsVisible = (userIsAdmin && !org.DemoOrganisation); continue;
                        case MenuItemType.ApproveHours: shellItem.IsVisible = (userIsInApprovalgroup || userIsAdmin); continue;
                        case MenuItemType.ApproveLeave: shellItem.IsVisible = (userIsInApprovalgroup || userIsAdmin); continue;
                        case MenuItemType.RequestLeave: shellItem.IsVisible = !org.HideLeaveOfAbsenceFeature; continue;
                        case MenuItemType.CostsOverview: shellItem.IsVisible = org.UsersCanDownloadCostOverview; continue;
                        case MenuItemType.Reports: shellItem.IsVisible = true; continue;
                        case MenuItemType.TryOut: shellItem.IsVisible = true; continue;
                        case MenuItemType.TryOutNext: shellItem.IsVisible = true; continue;
                        case MenuItemType.TryOutDefineProjects: shellItem.IsVisible = true; continue;
                        case MenuItemType.TryOutSignUpCompleted: shellItem.IsVisible = true; continue;
                        case MenuItemType.Demo: shellItem.IsVisible = true; continue;
                        case MenuItemType.FreeSignUp: shellItem.IsVisible = true; continue;
                        case MenuItemType.PrivacyPolicy: shellItem.IsVisible = true; continue;
                    }

                    shellItem.IsVisible = true;
                }
            }

        }

        /// <summary>
        /// Show or hide the menu items for the logout menu
        /// </summary>
        /// <param name="currentMenu">current menu</param>
        public void ShowHideLogOutMenu(MenuItemType currentMenu)
        {          
            // currentMenu is the page being shown. For example, with About the visible entries are
            // Home, About, Demo, PrivacyPolicy and WebSite, and all others are hidden.
            foreach (MenuItemType menu in GetAllLogOutMenuItems().ToList())
            {
                var shellItem = Items.Where(i => i.Title == GetMenuItem(menu).Title).FirstOrDefault();
                if (shellItem != null)
                {
                    switch (menu)
                    {
                        case MenuItemType.Home: shellItem.IsVisible = true; continue;
                        case MenuItemType.About: shellItem.IsVisible = (currentMenu == MenuItemType.Home || currentMenu == MenuItemType.About); continue;
                        case MenuItemType.Login:
                            // The two switches together show Login when the current page is Home,
                            // FreeSignUp, Login or TryOut. For any other page execution reaches
                            // the line that hides it.
                            switch (currentMenu)
                            {
                                case MenuItemType.Home: 
                                case MenuItemType.FreeSignUp: 
                                    shellItem.IsVisible = true; continue;
                            }
                            switch(currentMenu)
                            {
                                case MenuItemType.Login:
                                case MenuItemType.TryOut:
                                    shellItem.IsVisible = true;
                                    continue;
                            }
                            shellItem.IsVisible = false;
                            continue;
                        case MenuItemType.Demo: shellItem.IsVisible = true; continue;
                        case MenuItemType.PrivacyPolicy: shellItem.IsVisible = (currentMenu == MenuItemType.FreeSignUp || currentMenu == MenuItemType.About || currentMenu == MenuItemType.TryOut); continue;
                        // ManageProjects, Reports and LogOff appear in the logged-out menu only on
                        // the demo page.
                        case MenuItemType.ManageProjects: shellItem.IsVisible = (currentMenu == MenuItemType.Demo); continue;
                        case MenuItemType.Reports: shellItem.IsVisible = (currentMenu == MenuItemType.Demo); continue;
                        case MenuItemType.WebSite: shellItem.IsVisible = (currentMenu == MenuItemType.About); continue;
                        case MenuItemType.LogOff: shellItem.IsVisible = (currentMenu == MenuItemType.Demo); continue;
                    }

                    // Entries in the list without a case above, such as FreeSignUp, are always
                    // hidden here.
                    shellItem.IsVisible = false;                 
                }
            }
        }

        /// <summary>
        /// Hide menu items.
        /// </summary>
        /// <param name="menuItems">menuitems</param>
        private void HideMenuItems(List<MenuItemType> menuItems)
        {
            // The list is copied before iterating, so the caller's list can change without
            // affecting the loop.
            foreach (MenuItemType menu in menuItems.ToList())
            {
                var tempMenuItem = Items.Where(i => i.Title == GetMenuItem(menu).Title).FirstOrDefault();
                if (tempMenuItem != null)
                    tempMenuItem.IsVisible = false;
            }
            // The flag is set whichever list was hidden, including the logged-in list on the
            // logged-out path.
            _isHideLogOutItems = true;
        }

        private async Task<bool> IsInApprovalGroup()
        {
            // A new service is created for each check. Network failures and timeouts count as not
            // being in an approval group, and any other exception reaches the caller's catch.
            ApprovalService approvalService = new();
            try
            {
                return await approvalService.IsInApprovalGroup();
            }
            catch (HttpRequestException ex)
            {
                SentrySdk.CaptureException(ex);
                return false;
            }
            catch (TaskCanceledException ex)
            {
                SentrySdk.CaptureException(ex);
                // Timeout or cancel
                return false;
            }
        }

        /// <summary>
        /// Check if the user is an admin.
        /// </summary>
        /// <returns>bool</returns>
        private async Task<bool> UserIsAdmin()
        {
            AccountInfo accountInfo = await SecureStorageAccountStore.GetAccountAsync();
            // The comparison is exact and case-sensitive: only "Admin" and "OrgAdmin" count as
            // admin.
            if (accountInfo.Role == "Admin" || accountInfo.Role == "OrgAdmin")
                return true;
            return false;
        }

        /// <summary>
        /// Check if the user is allowed to manage projects.
        /// </summary>
        /// <returns>bool</returns>
        private async Task<bool> IsUserAllowedManageProjects()
        {
            var organisation = await OrgCtx.GetAsync();
            AccountInfo accountInfo = await SecureStorageAccountStore.GetAccountAsync();
            // Only the "User" role is granted this by the organisation flag. Admins get project
            // management through UserIsAdmin instead.
            if (accountInfo.Role == "User" && organisation.AllowUsersToAddProjects)
                return true;
            return false;
        }

        /// <summary>
        /// Get all log in menu items.
        /// </summary>
        /// <returns>a list of menuitems</returns>
        private List<MenuItemType> GetAllLogInMenuItems()
        {
            // A new list is returned on each call, so callers may change it. Its order sets the
            // flyout order when it is passed to LoadPages.
            var logInMenus = new List<MenuItemType>()
            {
                MenuItemType.AddHours,
                MenuItemType.Timer,
                MenuItemType.AddMaterials,
                MenuItemType.AddTravelDistanceEntry,
                MenuItemType.AddExpenseEntry,
                MenuItemType.WebSite,
                MenuItemType.MarkPeriodAsCompleted,
                MenuItemType.Settings,
                MenuItemType.ManageProjects,
                MenuItemType.Reports,
                MenuItemType.InviteUser,
                MenuItemType.ApproveHours,
                MenuItemType.RequestLeave,
                MenuItemType.ApproveLeave,
                MenuItemType.CostsOverview,
                MenuItemType.LogOff
            };
            return logInMenus;
        }

        /// <summary>
        /// Get all log out menu items.
        /// </summary>
        /// <returns>a list of menuitems</returns>
        private List<MenuItemType> GetAllLogOutMenuItems()
        {
            // Also holds ManageProjects, Reports and LogOff, which ShowHideLogOutMenu shows only
            // for the demo organisation, so the demo menu reuses this set.
            var logOutMenus = new List<MenuItemType>()
            {
                MenuItemType.Home,
                MenuItemType.About,
                MenuItemType.Login,
                MenuItemType.Demo,
                MenuItemType.ManageProjects,
                MenuItemType.Reports,
                MenuItemType.WebSite,
                MenuItemType.PrivacyPolicy,
                MenuItemType.LogOff,
                MenuItemType.FreeSignUp
            };
            return logOutMenus;
        }

        #endregion
    }
}
