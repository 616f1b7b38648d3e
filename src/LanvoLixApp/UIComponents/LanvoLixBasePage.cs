/*
 * Base content page that gives derived pages a dimming spinner overlay driven by ShowSpinner,
 * theme colours applied on each appearance, role checks against the stored account, project rule
 * lookups and device location capture. OrgCtx and LoginManager are looked up from the app's
 * service providers on first use and then cached in their fields. A page that wraps its layout
 * with GetOverlayLoadingIndicator can set ShowSpinner to true around slow work; the overlay then
 * covers the page and takes its input until ShowSpinner is false again. The role and project
 * helpers fetch fresh data on every call and cache nothing.
 */
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Models;
using LanvoLix.Security;
using LanvoLix.Services;

namespace LanvoLixApp.UIComponents;

public class LanvoLixBasePage : ContentPage
{
    /// <summary>
    /// Bindable so the overlay and spinner can bind to it; it defaults to false, so the overlay
    /// starts hidden, and it binds two-way by default.
    /// </summary>
    public static readonly BindableProperty ShowSpinnerProperty = BindableProperty.Create(nameof(ShowSpinner), typeof(bool), typeof(LanvoLixBasePage), false, BindingMode.TwoWay);

    private OrganisationContext _orgCtx;
    /// <summary>
    /// The lookup runs on first access only; if the platform application, its service provider or
    /// the registration is missing, it throws and leaves the field null, so the next access tries
    /// again.
    /// </summary>
    protected OrganisationContext OrgCtx => _orgCtx ??= IPlatformApplication.Current?.Services?
        .GetService(typeof(OrganisationContext)) as OrganisationContext
        ?? throw new InvalidOperationException("OrganisationContext not available. Ensure MAUI has created the window and the service is registered.");

    private LanvoLix.LoginManager _loginManager;
    /// <summary>
    /// GetRequiredService throws when no LoginManager is registered; after the first success the
    /// cached instance is reused.
    /// </summary>
    protected LanvoLix.LoginManager LoginManager
        => _loginManager ??= LanvoLix.MauiProgram.AppServices.GetRequiredService<LanvoLix.LoginManager>();

    public bool ShowSpinner
    {
        get => (bool)GetValue(ShowSpinnerProperty);
        set => SetValue(ShowSpinnerProperty, value);
    }

    /// <summary>
    /// Puts the control and the overlay in the same single-cell Grid, so the overlay lies on top of
    /// the control at the same size.
    /// </summary>
    protected Grid GetOverlayLoadingIndicator(IView control)
    {
        var container = new Grid();

        container.Children.Add(control);

        // Overlay with spinner centered
        var overlay = new Grid
        {
            BackgroundColor = new Color(0, 0, 0, 0.45f),
            InputTransparent = false,
            ZIndex = 1
        };
        // Visibility follows ShowSpinner on this page, not on the BindingContext; while visible,
        // the overlay sits above the control (ZIndex 1) and is not input-transparent, so touches
        // do not reach the control.
        overlay.SetBinding(IsVisibleProperty, new Binding(nameof(ShowSpinner), source: this));

        // Three rows (we'll only use row 0)
        overlay.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        // With three equal star rows, the spinner in row 0 is centred in the top third of the
        // overlay, not in its middle.
        overlay.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        overlay.RowDefinitions.Add(new RowDefinition(GridLength.Star));

        var center = new VerticalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Spacing = 12
        };
        var spinner = new ActivityIndicator();
        // The spinner animates only while ShowSpinner is true, so it stops together with the
        // overlay hiding.
        spinner.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(ShowSpinner), source: this));

        center.Children.Add(spinner);
        overlay.Add(center);               // attached properties: Grid.SetRow(center, 0)
        Grid.SetRow(center, 0);

        container.Children.Add(overlay);

        return container;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Runs after the base handler on every appearance, so the theme colours are applied again
        // each time the page comes back into view.
        ThemeHelper.ApplyThemeColors(Content);
    }

    /// <summary>
    /// True for the "Admin" and "OrgAdmin" roles. The role is compared with ==, which is ordinal
    /// and case-sensitive, so "admin" does not match.
    /// </summary>
    protected async Task<bool> IsAdminRole()
    {
        var account = await SecureStorageAccountStore.GetAccountAsync();
        if (account.Role == "Admin" || account.Role == "OrgAdmin")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for "OrgAdmin", so an "Admin" account passes IsAdminRole but fails this check.
    /// </summary>
    protected async Task<bool> IsOrgAdminRole()
    {
        var account = await SecureStorageAccountStore.GetAccountAsync();
        if (account.Role == "OrgAdmin")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for the exact role "User".
    /// </summary>
    protected async Task<bool> IsUserRole()
    {
        var account = await SecureStorageAccountStore.GetAccountAsync();
        if (account.Role == "User")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when either the project or its parent requires an activity; for example, a parent that
    /// requires one with a project that does not gives true.
    /// </summary>
    protected async Task<bool> IsProjectActivityRequired(Guid? parentProjectId, Guid projectId)
    {
        var projectService = new ProjectService();
        // A new service instance fetches the whole project list on every call, and the list is
        // filtered here.
        var allProjects = await projectService.GetProjects2();

        // Find the relevant project objects
        Project2 parentProject = allProjects.Where(x => x.Id == parentProjectId).FirstOrDefault();
        Project2 project = allProjects.Where(x => x.Id == projectId).FirstOrDefault();

        bool activityRequired = false;

        // An id that matches no project, such as a null parent id, leaves that object null, which
        // counts as not requiring an activity.
        bool parentProjectRequire = parentProject?.IsActivityRequired ?? false;
        bool projectRequire = project?.IsActivityRequired ?? false;

        if (parentProjectRequire || projectRequire)
        {
            activityRequired = true;
        }

        return activityRequired;
    }

    /// <summary>
    /// Same lookup as IsProjectActivityRequired, but it reads IsTimeTrackingCodeRequired; either
    /// flag set gives true, and a project that is not found counts as false.
    /// </summary>
    protected async Task<bool> IsTimeTrackingCodeRequired(Guid? parentProjectId, Guid projectId)
    {
        var projectService = new ProjectService();
        var allProjects = await projectService.GetProjects2();

        // Find the relevant project objects
        Project2 parentProject = allProjects.Where(x => x.Id == parentProjectId).FirstOrDefault();
        Project2 project = allProjects.Where(x => x.Id == projectId).FirstOrDefault();

        bool timeTrackingCodeRequired = false;

        bool parentProjectRequire = parentProject?.IsTimeTrackingCodeRequired ?? false;
        bool projectRequire = project?.IsTimeTrackingCodeRequired ?? false;

        if (parentProjectRequire || projectRequire)
        {
            timeTrackingCodeRequired = true;
            return timeTrackingCodeRequired; // We don't need to check further
        }

        return timeTrackingCodeRequired;
    }

    /// <summary>
    /// Returns null when permission is denied, when no fix is obtained, or when any step throws;
    /// only the last case shows an alert, so a caller cannot tell the first two apart.
    /// </summary>
    protected async Task<LanvoLix.MAUI.App.Model.UserLocation?> CaptureLocationAsync()
    {
        try
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            // The user is asked only when the permission is not already granted; a refusal ends
            // here without an alert.
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                    return null;
            }

            // Requests the best accuracy, with a 10 second timeout for the fix.
            var loc = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));
            if (loc == null) return null;

            string? address = null;
            var placemarks = await Geocoding.GetPlacemarksAsync(loc);
            // Only the first placemark is used; a null or empty result leaves address null, so the
            // coordinates are used instead.
            var pm = placemarks?.FirstOrDefault();
            if (pm != null)
            {
                // Stray spaces and commas of missing parts at either end are trimmed, so all parts
                // empty leave an empty address and the coordinates are used.
                address = $"{pm.Thoroughfare} {pm.SubThoroughfare}, {pm.Locality} {pm.AdminArea}, {pm.CountryName}".Trim(' ', ',');
            }

            // An unknown accuracy is stored as 0. The fallback address gives the coordinates to
            // six decimals, using the current culture's number format.
            return new LanvoLix.MAUI.App.Model.UserLocation
            {
                Latitude = loc.Latitude,
                Longitude = loc.Longitude,
                AccuracyMeters = loc.Accuracy ?? 0,
                Address = string.IsNullOrWhiteSpace(address) ? $"{loc.Latitude:0.000000},{loc.Longitude:0.000000}" : address
            };
        }
        catch (Exception ex)
        {
            // Permission, location and geocoding errors all end here; the message is shown with
            // localized title and button text, and then null is returned.
            await DisplayAlert(LanvoLix.L10n.Localize("Error"), ex.Message, LanvoLix.L10n.Localize("Ok"));
            return null;
        }
    }
}
