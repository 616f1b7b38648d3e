/*
 * Lets the user attach an image with a comment to an expense item entry, either as a new
 * attachment or by editing an existing one. The constructor decides the mode. The Guid constructor
 * sets _isCreate and starts from an empty list item. The list-item constructor pre-fills the
 * comment and image. An image comes from the file picker, which copies it into the cache, or from
 * the camera, and its local path is kept in _selectedImagePath. Saving streams that file, or the
 * existing server file when none was chosen, through ExpenseEntryService as a POST or PUT, then
 * closes the modal and sends a PoppedMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Net.Http.Headers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLixApp.UIComponents;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Services;
using LanvoLix.Models;
using LanvoLixApp.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Grid = Microsoft.Maui.Controls.Grid;

namespace LanvoLix
{
    public class ExpenseEntryFilePage : LanvoLixBasePage
    {
        private ExpenseItemFilePageViewModel viewModel;
        private Image _selectedImage;
        private Editor _commentBox;
        private Button _saveButton;
        private Button _cancelButton;
        /// <summary>
        /// Stays null in edit mode until the user picks or captures a new image;
        /// SaveExpenseItemEntryFile uses that to decide between reading a local file and fetching
        /// the stored one.
        /// </summary>
        private string _selectedImagePath;
        private ScrollView _dataEntryScrollView;
        private Grid _buttonGrid;
        /// <summary>
        /// Parent entry id for a new attachment; only the Guid constructor sets it, and only the
        /// POST branch reads it.
        /// </summary>
        private Guid _selectedExpenseItemEntry;
        /// <summary>
        /// Left false by the edit constructor, so saving an existing attachment goes through the
        /// PUT branch.
        /// </summary>
        private bool _isCreate;

        /// <summary>
        /// Create mode: SetupPageUI must run before any control field is used, because it is what
        /// creates the image, editor and buttons.
        /// </summary>
        public ExpenseEntryFilePage(Guid selectedExpenseItemEntry)
        {
            Application.Current.UserAppTheme = AppTheme.Light;
            _selectedExpenseItemEntry = selectedExpenseItemEntry;

            viewModel = new ExpenseItemFilePageViewModel();
            viewModel.SelectedExpenseItemEntryFile = new ExpenseItemFileListItem();

            SetupPageUI();
            _isCreate = true;
        }

        /// <summary>
        /// Edit mode: the comment box and image are filled only after SetupPageUI has created them,
        /// and the image is shown straight from ImageSrc without setting _selectedImagePath.
        /// </summary>
        public ExpenseEntryFilePage(ExpenseItemFileListItem expenseItemFile)
        {
            Application.Current.UserAppTheme = AppTheme.Light;

            viewModel = new ExpenseItemFilePageViewModel();

            viewModel.SelectedExpenseItemEntryFile = expenseItemFile;

            SetupPageUI();

            _commentBox.Text = expenseItemFile.Description;
            _selectedImage.Source = expenseItemFile.ImageSrc;
            _selectedImage.IsVisible = true;
        }

        /// <summary>
        /// Each time the page appears, login is checked again, and a signed-out user is sent back
        /// to a fresh AppShell root.
        /// </summary>
        protected async override void OnAppearing()
    {
        base.OnAppearing();

        var isAuthenticated = await LoginManager.IsLoggedInAsync();
        if (!isAuthenticated)
        {
            var win = Application.Current?.Windows.FirstOrDefault();
            // The root is replaced only when it is not already an AppShell, so an existing shell
            // is not rebuilt.
            if (win?.Page == null || win.Page.GetType() != typeof(AppShell))
                win.Page = new AppShell();
        }
    }

        /// <summary>
        /// Builds the whole view in code: upload and camera buttons, a hidden 200x200 preview, and
        /// the comment editor inside a scroll view, followed by the cancel/save row, all under the
        /// modal title.
        /// </summary>
        private void SetupPageUI()
        {
            _dataEntryScrollView = new ScrollView();

            Button uploadButton = new Button()
            {
                Text = L10n.Localize("Upload"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill
            };
            uploadButton.Clicked += OnMediaPickerButtonClicked;

            Button capturePhotoButton = new Button()
            {
                Text = L10n.Localize("TakePhoto"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill
            };
            capturePhotoButton.Clicked += OnCapturePhotoButtonClicked;

            StackLayout buttonStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10
            };
            buttonStack.Children.Add(uploadButton);
            buttonStack.Children.Add(capturePhotoButton);

            _selectedImage = new Image
            {
                HeightRequest = 200,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                IsVisible = false
            };

            _commentBox = new Editor
            {
                Placeholder = L10n.Localize("EnterComment"),
                HorizontalTextAlignment = TextAlignment.Start,
                AutoSize = EditorAutoSizeOption.TextChanges,
                Margin = new Thickness(10),
                BackgroundColor = Colors.White,
                TextColor = Colors.Black
            };

            StackLayout viewStackLayout = new StackLayout()
            {
                Spacing = 3
            };
            viewStackLayout.Children.Add(buttonStack);
            viewStackLayout.Children.Add(_selectedImage);
            viewStackLayout.Children.Add(_commentBox);

            _dataEntryScrollView.Content = viewStackLayout;

            _saveButton = new Button()
            {
                Text = L10n.Localize("SaveButton"),
                Style = (Style)Application.Current.Resources["ButtonStyle"]
            };
            _cancelButton = new Button()
            {
                Text = L10n.Localize("CancelButton"),
                Style = (Style)Application.Current.Resources["ButtonStyle"]
            };

            // Both columns use 50 star units, so cancel and save each get half the row width.
            _buttonGrid = new Grid()
            {
                Padding = 5,
                ColumnSpacing = 10,
                RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }
            },
                ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
            }
            };

            // Cancel goes in column 0 on the left, save in column 1 on the right.
            _buttonGrid.Add(_cancelButton, 0, 0);
            _buttonGrid.Add(_saveButton, 1, 0);

            _saveButton.Clicked += OnSaveButtonClicked;
            _cancelButton.Clicked += OnCancelButtonClicked;

            var rootLayout = new StackLayout
            {
                Padding = 0,
                Children =
            {
                new PageTitleModal
                {
                    HorizontalOptions = LayoutOptions.Fill,
                },

                new StackLayout
                {
                    BackgroundColor = Colors.White,
                    Padding = new Thickness(10, 40, 10, 10),
                    VerticalOptions = LayoutOptions.Start,
                    Children =
                        {
                            _dataEntryScrollView,
                            _buttonGrid
                        }
                }
            }
            };

            this.Content = rootLayout;

            // Apply theme colors to the page
            ThemeHelper.ApplyThemeColors(this.Content);
        }

        /// <summary>
        /// Lets the user pick an image file and shows it in the preview.
        /// </summary>
        private async void OnMediaPickerButtonClicked(object sender, EventArgs e)
        {
            try
            {
                var result = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = L10n.Localize("SelectImage"),
                    FileTypes = FilePickerFileType.Images
                });

                if (result != null)
                {
                    // Recreates the list item if it is missing before the file name is written
                    // into it.
                    if (viewModel.SelectedExpenseItemEntryFile == null)
                    {
                        viewModel.SelectedExpenseItemEntryFile = new ExpenseItemFileListItem();
                    }
                    viewModel.SelectedExpenseItemEntryFile.FileName = result.FileName;

                    // Copy the picked image to the cache
                    var cacheFilePath = Path.Combine(FileSystem.CacheDirectory, result.FileName);
                    // The picked content is copied into the cache under its own file name, so
                    // SaveExpenseItemEntryFile can later open it by path. Picking a file with the
                    // same name again overwrites the earlier copy through FileMode.Create.
                    using (var pickedStream = await result.OpenReadAsync())
                    using (var targetStream = File.Open(cacheFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await pickedStream.CopyToAsync(targetStream);
                    }

                    _selectedImagePath = cacheFilePath;

                    _selectedImage.Source = ImageSource.FromFile(cacheFilePath);
                    _selectedImage.IsVisible = true;
                    // Only this handler touches the save button's enabled state; the camera path
                    // leaves it unchanged.
                    _saveButton.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                // Any failure while picking or copying shows one generic localized message instead
                // of the exception text.
                await DisplayAlert(L10n.Localize("Error"), L10n.Localize("ImageUploadError"), "OK");
            }
        }

        /// <summary>
        /// Captures a photo after making sure camera permission is granted, then shows it in the
        /// preview.
        /// </summary>
        private async void OnCapturePhotoButtonClicked(object sender, EventArgs e)
        {
            try
            {
                var hasCameraPermission = await CheckAndRequestCameraPermissionAsync();
                if (!hasCameraPermission)
                {
                    await DisplayAlert(L10n.Localize("PermissionDenied"), L10n.Localize("CameraPermission"), "OK");
                    return;
                }

                var result = await MediaPicker.CapturePhotoAsync();

                if (result != null)
                {
                    // On iOS the capture is copied into AppDataDirectory under a name that is a
                    // localized prefix plus a timestamp down to the second, so it stays under a
                    // known path. Other platforms keep the path MediaPicker returns.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        // Generate a unique filename
                        var newFileName = $"{L10n.Localize("Expenses")}_{DateTime.Now:yyyyMMdd_HHmmss}.jpg";
                        // Captures taken within the same second produce the same name, and the
                        // later one replaces that existing file.
                        var localPath = Path.Combine(FileSystem.AppDataDirectory, newFileName);

                        // Save the image to the local filesystem
                        using (var stream = await result.OpenReadAsync())
                        using (var newStream = File.Create(localPath))
                            await stream.CopyToAsync(newStream);

                        // Update the UI and viewModel
                        _selectedImagePath = localPath;
                        _selectedImage.Source = ImageSource.FromFile(localPath);
                        _selectedImage.IsVisible = true;
                        // Both constructors set SelectedExpenseItemEntryFile, so unlike the picker
                        // handler this code does not recreate it.
                        viewModel.SelectedExpenseItemEntryFile.FileName = newFileName;

                        // Force layout re-measurement
                        _dataEntryScrollView.InvalidateMeasure();
                    }
                    else
                    {
                        // For non-iOS platforms, use the existing path
                        _selectedImagePath = result.FullPath;
                        // No copy is made here; saving later reads the file at the FullPath that
                        // MediaPicker returned.
                        _selectedImage.Source = ImageSource.FromFile(result.FullPath);
                        _selectedImage.IsVisible = true;
                        viewModel.SelectedExpenseItemEntryFile.FileName = result.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the picker handler, the raw exception message is shown to the user.
                await DisplayAlert(L10n.Localize("Error"), ex.Message, "OK");
            }
        }

        /// <summary>
        /// Asks for permission only when the current status is not Granted.
        /// </summary>
        private async Task<bool> CheckAndRequestCameraPermissionAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            // Any result other than Granted, such as Denied, counts as a refusal.
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Saving needs an image source and a non-empty comment; a comment made only of whitespace
        /// still passes the IsNullOrEmpty check.
        /// </summary>
        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            if (_selectedImage.Source != null && !string.IsNullOrEmpty(_commentBox.Text))
            {
                // The button is disabled while the upload runs so repeated taps cannot start a
                // second save, and the finally block turns it back on even when saving throws.
                _saveButton.IsEnabled = false;
                try
                {
                    await SaveExpenseItemEntryFile();
                }
                finally
                {
                    _saveButton.IsEnabled = true;
                }
            }
            else
            {
                await DisplayAlert(L10n.Localize("Error"), L10n.Localize("SelectImageComment"), "OK");
            }
        }

        /// <summary>
        /// Returns whether the service reported success, and closes the page only in that case.
        /// </summary>
        private async Task<bool> SaveExpenseItemEntryFile()
        {
            Stream imageStream;
            // A locally chosen image takes priority over the stored file.
            if (!string.IsNullOrEmpty(_selectedImagePath))
            {
                imageStream = File.OpenRead(_selectedImagePath);
            }
            else
            {
                // In edit mode with no new image, the stored file is downloaded by entry id and
                // Uri so it can be sent back with the updated comment.
                imageStream = await new ExpenseEntryService().GetExpenseItemEntryFileStream(
                    viewModel.SelectedExpenseItemEntryFile.ExpenseItemEntryId,
                    viewModel.SelectedExpenseItemEntryFile.Uri);
            }

            // The stream is opened before the try block, so a failure while opening it propagates
            // without reaching the dispose.
            try
            {
                bool saved;
                if (_isCreate)
                {
                    saved = await new ExpenseEntryService().PostExpenseItemEntryFile(
                        _selectedExpenseItemEntry,
                        viewModel.SelectedExpenseItemEntryFile.FileName,
                        imageStream,
                        _commentBox.Text);
                }
                else
                {
                    saved = await new ExpenseEntryService().PutExpenseItemEntryFile(
                        viewModel.SelectedExpenseItemEntryFile.ExpenseItemEntryId,
                        viewModel.SelectedExpenseItemEntryFile.Uri,
                        viewModel.SelectedExpenseItemEntryFile.FileName,
                        imageStream,
                        _commentBox.Text);
                }

                // On failure the page stays open and false is returned, so the user can try again.
                if (saved)
                {
                    // The page is popped only when Shell reports a non-empty modal stack.
                    if (Shell.Current.Navigation.ModalStack.Any())
                        await Navigation.PopModalAsync();

                    // Listeners are notified only after a successful save.
                    WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
                }

                return saved;
            }
            finally
            {
                // Disposes the stream whether the service call succeeds, fails or throws.
                imageStream?.Dispose();
            }
        }
        /// <summary>
        /// Closes the modal without saving; the pop task is started but not awaited.
        /// </summary>
        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
