/*
 * A page where a logged-in user picks a date range and saves a costs overview report to a file.
 * When the page appears it checks the login and, if the user is not logged in, sets the window's
 * root page to AppShell. The download handler reads the stored user id and both picker dates, gets
 * a file name and stream from ReportService, and passes them to FileSaver. The date handlers keep
 * the start date no later than the end date.
 */
using Microsoft.Maui.Storage;
using LanvoLix;
using CommunityToolkit.Maui.Storage;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using System;
using System.Threading;

namespace LanvoLixApp.Views;

public partial class CostsOverviewPage : LanvoLixBasePage
{
    public CostsOverviewPage()
    {
        InitializeComponent();
        BindingContext = new CostsOverviewViewModel();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // When the user is not logged in, the window's root page is replaced with AppShell.
        if (!await LoginManager.IsLoggedInAsync())
        {
            var window = Application.Current?.Windows.FirstOrDefault();
            if (window != null)
            {
                window!.Page = new AppShell();
            }

        }
    }

    private async void DownloadCostsOverview_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // With the empty default, Guid.Parse throws, so the catch below shows the failure.
            string userId = Preferences.Default.Get("UserId", "");
            // An unset picker falls back to today.
            DateTime startDate = StartDatePicker.Date ?? DateTime.Today;
            DateTime endDate = EndDatePicker.Date ?? DateTime.Today;

            var report = new ReportService();

            // Get filename and stream from service
            var (fileName, stream) = await report.DownloadCostsOverview(Guid.Parse(userId), startDate, endDate);

            // The stream is disposed after the save attempt, whether it succeeds or not.
            using (stream)
            {
                // Save via CommunityToolkit.Maui FileSaver
                var result = await FileSaver.Default.SaveAsync(
                    initialPath: fileName,
                    stream: stream,
                    cancellationToken: CancellationToken.None);

                if (result.IsSuccessful)
                {
                    await DisplayAlert(
                        L10n.Localize("DownloadComplete"),
                        $"{L10n.Localize("FileSavedTo")} {result.FilePath}",
                        "OK");
                }
                else
                {
                    await DisplayAlert(L10n.Localize("Error"), L10n.Localize("UnableToSaveFile"), "OK");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Download failed", ex.Message, "OK");
        }
    }

    private void StartDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // Example: choosing a start of 10 March while the end is 5 March moves the end to 10
        // March.
        if (StartDatePicker != null && EndDatePicker != null && StartDatePicker.Date > EndDatePicker.Date)
        {
            EndDatePicker.Date = StartDatePicker.Date;
        }
    }

    private void EndDatePicker_DateSelected(object sender, DateChangedEventArgs e)
    {
        // This is the mirror rule: an end date before the start pulls the start back to match it.
        if (StartDatePicker.Date > EndDatePicker.Date)
        {
            StartDatePicker.Date = EndDatePicker.Date;
        }
    }
}
