/*
 * Shows the receipt files of one expense line, each with its image, and lets the user add, replace
 * or delete them. The expense line is read from NavigationService once, in the constructor, so it
 * must be set before the page is created. The list reloads when the page appears, after a delete,
 * and on any PoppedMessage. The selected file is kept in the view model and mirrored in each row's
 * IsSelected, which drives the row highlight.
 */
using System.Collections.ObjectModel;
using LanvoLix;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLix.MAUI.App.Services;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using CommunityToolkit.Mvvm.Messaging;

namespace LanvoLixApp.Views;

/// <summary>
/// The receipt files of the expense line in NavigationService.ExpenseItemEntry, with add, replace
/// and delete.
/// </summary>
public partial class ListExpenseEntryReceiptsPage : LanvoLixBasePage
{
    private ExpenseItemFilePageViewModel ViewModel;

    public ListExpenseEntryReceiptsPage()
    {
        InitializeComponent();

        ViewModel = new ExpenseItemFilePageViewModel();
        // If this is null, the first RefreshList throws when it reads the Id.
        ViewModel.ExpenseItemEntry = NavigationService.ExpenseItemEntry;
        BindingContext = ViewModel;

        WeakReferenceMessenger.Default.Register<PoppedMessage>(this, async (r, m) =>
        {
            await RefreshList();
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // A signed-out user gets a new AppShell as the window's page, and nothing is loaded.
        if (!await LoginManager.IsLoggedInAsync())
        {
            if (Application.Current?.Windows.FirstOrDefault() is { } window)
                window.Page = new AppShell();
            return;
        }

        await RefreshList();
    }

    /// <summary>
    /// Each file's image is loaded here, so the replace page can show it and save it unchanged.
    /// </summary>
    private async Task RefreshList()
    {
        var service = new ExpenseEntryService();
        // One call lists the files, then the loop fetches each image in turn, so three files mean
        // four awaited requests before the list appears.
        var files = await service.GetExpenseItemEntryFiles(ViewModel.ExpenseItemEntry.Id);
        var items = new ObservableCollection<ExpenseItemFileListItem>();

        foreach (var file in files)
        {
            var item = new ExpenseItemFileListItem
            {
                Id = file.Id,
                ExpenseItemEntryId = file.ExpenseItemEntryId,
                Uri = file.Uri,
                Description = file.Description,
                FileName = file.FileName,
                Created = file.Created,
                Updated = file.Updated
            };

            item.ImageStream = await service.GetExpenseItemEntryFileStream(item.ExpenseItemEntryId, item.Uri);
            // With no stream, ImageSrc stays unset and the row shows no image.
            if (item.ImageStream != null)
            {
                // A stream source is read each time the image loads, so it gets its own copy of the bytes.
                var bytes = new MemoryStream();
                await item.ImageStream.CopyToAsync(bytes);
                item.ImageSrc = ImageSource.FromStream(() => new MemoryStream(bytes.ToArray()));
            }

            items.Add(item);
        }

        ViewModel.ExpenseItemFiles = items;
        // The old selection goes with the old rows, so Modify and Delete need a new pick after
        // every reload.
        ViewModel.SelectedExpenseItemEntryFile = null;
        ExpenseItemFiles.ItemsSource = ViewModel.ExpenseItemFiles;
    }

    private async void AddReceipt_Clicked(object sender, EventArgs e)
    {
        // A new receipt is given only the expense line's id; replacing one passes the whole
        // selected list item instead.
        await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ExpenseEntryFilePage(ViewModel.ExpenseItemEntry.Id)));
    }

    private async void ModifyReceipt_Clicked(object sender, EventArgs e)
    {
        if (ViewModel.SelectedExpenseItemEntryFile != null)
            await Navigation.PushModalAsync(new LanvoLixNavigationPage(new ExpenseEntryFilePage(ViewModel.SelectedExpenseItemEntryFile)));
        else
            await DisplayAlert(L10n.Localize("Update"), L10n.Localize("ValidateUpdate"), "OK");
    }

    private async void DeleteReceipt_Clicked(object sender, EventArgs e)
    {
        if (ViewModel.SelectedExpenseItemEntryFile != null)
        {
            if (await DisplayAlert(L10n.Localize("Delete"), L10n.Localize("DeleteConfirmation"), L10n.Localize("Yes"), L10n.Localize("No")))
            {
                // The file is addressed by the expense line's id and the file's Uri, not by the
                // file's own Id.
                await new ExpenseEntryService().DeleteExpenseItemEntryFile(ViewModel.ExpenseItemEntry.Id, ViewModel.SelectedExpenseItemEntryFile.Uri);
                await RefreshList();
            }
        }
        else
        {
            await DisplayAlert(L10n.Localize("Delete"), L10n.Localize("ValidateDelete"), "OK");
        }
    }

    private async void BackButton_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    /// <summary>
    /// Only the selected row is highlighted.
    /// </summary>
    private void ExpenseItemFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clears the old row's highlight first: moving from row A to row B sets A false, then B
        // true.
        if (ViewModel.SelectedExpenseItemEntryFile != null)
            ViewModel.SelectedExpenseItemEntryFile.IsSelected = false;

        // An empty or null selection leaves the field null, so Modify and Delete then show their
        // alerts.
        ViewModel.SelectedExpenseItemEntryFile = e.CurrentSelection?.FirstOrDefault() as ExpenseItemFileListItem;

        if (ViewModel.SelectedExpenseItemEntryFile != null)
            ViewModel.SelectedExpenseItemEntryFile.IsSelected = true;
    }
}
