/*
 * A modal form for adding or editing one day of a leave request, holding a date and a number of
 * hours. When the page appears it checks the login, builds its controls in code, and fills them
 * from the view model's SelectedItem when one is set. Saving runs Validate, which gathers
 * localized error messages. An empty result leads to SaveLeaveDetail, which creates or updates the
 * day through ApprovalService, closes the modal and broadcasts a PoppedMessage. The view model
 * holds the shared state: the parent request, the days it already has and the day being edited.
 */
using System.Collections.ObjectModel;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using CommunityToolkit.Mvvm.Messaging;
namespace LanvoLix
{
    public class LeaveDetailPage:LanvoLixBasePage
    {

        /// <summary>
        /// The control fields stay null until SetupPageUI runs from OnAppearing, so SelectedDate
        /// and the save path depend on the page having appeared first.
        /// </summary>
        LeaveDetailPageViewModel _viewModel;        
        DatePicker datePicker;
        Entry hourEntry;
        Button saveButton;
        Button cancelButton;
        Grid buttonGrid;
        /// <summary>
        /// Builds a new view model that has no SelectedItem, so the page opens in create mode for
        /// the given request and its existing days.
        /// </summary>
        public LeaveDetailPage(LeaveRequestListItem selectedItem, ObservableCollection<LeaveDetailListItem> leaveDetails)
        {
            Application.Current.UserAppTheme = AppTheme.Light;
            _viewModel = new LeaveDetailPageViewModel();
            _viewModel.LeaveRequestListItem = selectedItem;
            _viewModel.LeaveDetails = leaveDetails;
        }
        /// <summary>
        /// Uses the caller's view model as it is; a SelectedItem already set on it puts the page in
        /// edit mode.
        /// </summary>
        public LeaveDetailPage(LeaveDetailPageViewModel viewModel)
        {
            Application.Current.UserAppTheme = AppTheme.Light;
            _viewModel = viewModel;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // When not logged in, the window root becomes a new AppShell unless it already is one.
            // The rest of this method still runs afterwards, so the form is built either way.
            if (!await LoginManager.IsLoggedInAsync())
            {
                var win = Application.Current?.Windows.FirstOrDefault();
                if (win?.Page?.GetType() != typeof(AppShell))
                    win.Page = new AppShell();               
            }
            // Controls are rebuilt on every appearance, so fields are refilled from SelectedItem
            // afterwards and any earlier unsaved input is dropped.
            await SetupPageUI();
            if (_viewModel?.SelectedItem != null)
                await PopulateUpdateFields();
        }
        async Task SetupPageUI()
        {
            // Format "D" shows the long date pattern of the current culture.
            datePicker = new DatePicker() { Format = "D" };
            hourEntry = new Entry() { TextColor = Colors.Black,Keyboard=Keyboard.Numeric };
            hourEntry.Behaviors.Add(new LanvoLixApp.Utilities.LimitNumericDecimalPlacesBehavior() { MaxNumberOfDecimalPlaces = 2 });
            var viewLayout = new StackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        TextColor = Colors.Black,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = L10n.Localize("SelectDate")
                    },
                    datePicker,
                    new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = L10n.Localize("EnterHours"),
                        TextColor = Colors.Black
                    },
                    hourEntry
                }
            };
            saveButton = new Button() { Text = L10n.Localize("SaveButton"), Style = (Style)Application.Current.Resources["ButtonStyle"] };
            cancelButton = new Button() { Text = L10n.Localize("CancelButton"), Style = (Style)Application.Current.Resources["ButtonStyle"] };
            buttonGrid = new Grid()
            {
                Padding = new Thickness(5),
                ColumnSpacing = 10,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) } }
            };
            buttonGrid.Add(cancelButton, 0, 0);
            buttonGrid.Add(saveButton, 1, 0);
            // Handlers are attached to the newly created buttons, so a rebuild does not stack
            // duplicate subscriptions.
            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;
            var scrollView = new ScrollView();
            var stackLayout = new StackLayout
            {
                Padding = 0,
                Children =
                {
                    new PageTitleModal
                    {
                        HorizontalOptions = LayoutOptions.Fill
                    },
                    new StackLayout
                    {
                        BackgroundColor = Colors.White,
                        Padding = new Thickness(10, 40, 10, 10),
                        VerticalOptions = LayoutOptions.Start,
                        Children =
                        {
                            viewLayout,
                            buttonGrid
                        }
                    }
                }
            };
            scrollView.Content = stackLayout;
            Content = scrollView;
            LanvoLix.MAUI.App.Utilities.ThemeHelper.ApplyThemeColors(Content);
        }
        async Task PopulateUpdateFields()
        {
            if (_viewModel?.SelectedItem != null)
            {
                if (datePicker != null)
                {
                    datePicker.Date = _viewModel.SelectedItem.Date;
                }
                if (hourEntry != null)
                {
                    // Formats with the current culture, the same culture that Convert.ToDecimal
                    // and decimal.TryParse use when the text is read back.
                    hourEntry.Text = _viewModel.SelectedItem.Hours.ToString();
                }
            }
        }
        public DateTime SelectedDate
        {
            get
            {
                return datePicker.Date.Value;
            }
        }
        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Pops only when a modal is on the Shell's stack; otherwise the click does nothing.
            if (Shell.Current.Navigation.ModalStack.Any())
            {
                await Navigation.PopModalAsync();
            }
        }
        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            await Save();
        }
        async Task Save()
        {
            // An empty string means valid. For example, blank hours on a Saturday yields two
            // newline-separated messages, shown together in one alert.
            var validationError = await Validate();
            if (string.IsNullOrEmpty(validationError))
            {
                await SaveLeaveDetail();
            }
            else
            {
                await DisplayAlert(L10n.Localize("Error"), validationError, "OK");
            }
        }
        async Task<bool> SaveLeaveDetail()
        {
            bool saved;
            // A null SelectedItem selects create, otherwise update.
            if (_viewModel.SelectedItem == null)
            {
                var _leaveItem = CreateLeaveDetail();
                ApprovalService _approvalService = new ApprovalService();
                saved = await _approvalService.CreateLeaveRequestDay(_leaveItem);
            }
            else
            {
                var _leaveItem = UpdateLeaveDetail();
                ApprovalService _approvalService = new ApprovalService();
                saved = await _approvalService.UpdateLeaveRequestDay(_leaveItem);
            }
            // When the service reports failure, the page stays open and shows no message.
            if (saved)
            {
                if (Shell.Current.Navigation.ModalStack.Any())
                {
                    await Navigation.PopModalAsync();
                }
                // Notifies subscribers of the default messenger after a successful save.
                WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
            }
            return saved;
        }
        LeaveDetailListItem UpdateLeaveDetail()
        {
            var item = _viewModel.SelectedItem;
            // Rebuilds the date at midnight, so a picker value carrying a time of 14:30 is stored
            // as 00:00 of the same day.
            item.Date = new DateTime(datePicker.Date.Value.Year, datePicker.Date.Value.Month, datePicker.Date.Value.Day, 0, 0, 0, 0);
            item.Hours = Convert.ToDecimal(hourEntry?.Text);
            return item;
        }
        LeaveDetailListItem CreateLeaveDetail()
        {
            var _leaveItem = new LeaveDetailListItem()
            {
                Id = Guid.NewGuid(),
                Date = new DateTime(datePicker.Date.Value.Year, datePicker.Date.Value.Month, datePicker.Date.Value.Day, 0, 0, 0, 0),
                Hours = Convert.ToDecimal(hourEntry.Text),
                LeaveRequestId = _viewModel.LeaveRequestListItem.Id
            };
            return _leaveItem;
        }
        async Task<string> Validate()
        {
            var sb = new System.Text.StringBuilder();
            // An empty entry and an unparsable entry give different messages; only one of the two
            // can be added.
            if (string.IsNullOrEmpty(hourEntry.Text))
            {
                sb.Append(L10n.Localize("ValidateHours") + Environment.NewLine);
            }
            else if (!string.IsNullOrEmpty(hourEntry.Text) && !decimal.TryParse(hourEntry.Text, out _))
            {
                sb.Append(L10n.Localize("ValidateHoursDecimal") + Environment.NewLine);
            }
            // Contains compares full DateTime values, so a stored date matches only when its time
            // part equals the picker's.
            var dates = _viewModel?.LeaveDetails?.Where(x => x.LeaveRequestId == _viewModel?.LeaveRequestListItem.Id).Select(x => x.Date).ToList();
            if (dates != null && dates.Contains(datePicker.Date.Value))
            {
                var id = _viewModel?.LeaveDetails?.Where(x => x.LeaveRequestId == _viewModel?.LeaveRequestListItem.Id && x.Date == datePicker.Date).FirstOrDefault()?.Id;
                // A date that matches the day being edited is allowed, so saving an edit without
                // changing its date passes. In create mode SelectedItem is null, so any match with
                // a non-null Id adds the duplicate message.
                if (id != _viewModel.SelectedItem?.Id)
                {
                    sb.Append(L10n.Localize("DateAlreadyExists") + Environment.NewLine);
                };
            }
            // Both bounds are inclusive. If the request or one of its bounds is null, that
            // comparison is false and the check is skipped.
            if (datePicker.Date < _viewModel?.LeaveRequestListItem?.StartDate || datePicker.Date > _viewModel?.LeaveRequestListItem?.EndDate)
            {
                sb.Append(L10n.Localize("DateOutsideLeavePeriod") + Environment.NewLine);
            }
            // Saturday and Sunday are rejected whatever the leave period allows.
            if (datePicker.Date.Value.DayOfWeek == DayOfWeek.Saturday || datePicker.Date.Value.DayOfWeek == DayOfWeek.Sunday)
            {
                sb.Append(L10n.Localize("DateIsWeekend") + Environment.NewLine);
            }
            // Each message ends with a newline, so any error leaves the result non-empty.
            return sb.ToString();

        }
    }
}
