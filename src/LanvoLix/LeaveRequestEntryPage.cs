/*
 * Lets the user create a new leave request or edit an existing one, in a form built in code. Each
 * time the page appears, it checks the login and fetches the user's open leave requests and the
 * leave activities. It then builds the controls and, in edit mode, fills them from the passed
 * request. Save runs Validate, which checks the form locally and also asks ApprovalService about
 * approved leave. It then creates or updates the request, closes the modal and broadcasts a
 * PoppedMessage. The activity list and selection live in the view model; dates and comment are
 * read straight from the controls.
 */
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using LanvoLix.MAUI.App.Services.Messages;
using LanvoLix.MAUI.App.Services;
using LanvoLix.MAUI.App.Utilities;
using LanvoLix.Models;
using LanvoLix.Services;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLix
{
    public class LeaveRequestEntryPage : LanvoLixBasePage

    {
        /// <summary>
        /// Holds the activity list, the picker's selected activity, and LeaveRequest, which is the
        /// request being edited or null for a new entry.
        /// </summary>
        private LeaveRequestEntryPageViewModel viewModel;
        /// <summary>
        /// The user's open leave requests, refetched on every appearing; Validate compares the
        /// chosen dates against them for overlaps.
        /// </summary>
        private List<LeaveRequest> leaveRequests;
        private DatePicker datePickerStartDate;
        private DatePicker datePickerEndDate;
        private Picker activityPicker;
        private Entry commentEntry;
        private Button saveButton;
        private Button cancelButton;
        private Grid buttonGrid;
        private ScrollView dataEntryScrollView;

        /// <summary>
        /// New-entry mode: the view model has no LeaveRequest, so saving creates a request.
        /// </summary>
        public LeaveRequestEntryPage()
        {
            Application.Current.UserAppTheme = AppTheme.Light;
            this.viewModel = new LeaveRequestEntryPageViewModel();
        }

        /// <summary>
        /// Edit mode: the list item is kept in the view model, drives the prefill in OnAppearing
        /// and makes saving an update.
        /// </summary>
        public LeaveRequestEntryPage(LeaveRequestListItem leaveRequest)
        {
            Application.Current.UserAppTheme = AppTheme.Light;
            this.viewModel = new LeaveRequestEntryPageViewModel() { LeaveRequest = leaveRequest };
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // When not logged in, the window's root page is replaced with AppShell unless it
            // already is one; the method still goes on to fetch data afterwards.
            if (!await LoginManager.IsLoggedInAsync())
            {
                Window window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
                if (window?.Page == null || window.Page.GetType() != typeof(AppShell))
                {
                    window.Page = new AppShell();
                }
            }

            leaveRequests = await new ApprovalService().GetOpenLeaveRequests();

            // Activities must be loaded before the prefill below, which looks the stored
            // ActivityId up in this list.
            await GetActivities();
            // Runs on every appearing, so each time all controls are recreated and their event
            // handlers attached again.
            SetupPageUI();

            if (viewModel?.LeaveRequest != null)
            {
                // Matches on Id because the activity list is freshly fetched, so the stored object
                // is not among its items. No match leaves the selection null, which validation
                // then reports. Set on the picker, whose binding passes it on to the view model.
                activityPicker.SelectedItem = viewModel.Activities.Where(a => a.Id == viewModel.LeaveRequest.ActivityId).FirstOrDefault();
                // These values overwrite the pickers' defaults after the UI exists; the start date
                // is set first, so its DateSelected handler may move the end date before the
                // stored end date is applied.
                datePickerStartDate.Date = viewModel.LeaveRequest.StartDate;
                datePickerEndDate.Date = viewModel.LeaveRequest.EndDate;
                commentEntry.Text = viewModel.LeaveRequest.Comment;
            }
        }

        /// <summary>
        /// Replaces the view model's activity list and HTML-decodes each name in place, so an
        /// entity such as "&amp;amp;" shows as "&amp;" in the picker.
        /// </summary>
        private async Task GetActivities()
        {
            this.viewModel.Activities = await new ActivityService().GetLeaveActivities();
            foreach (Activity2 activity in viewModel.Activities)
            {
                activity.Name = System.Net.WebUtility.HtmlDecode(activity.Name);
            }
        }


        private void SetupPageUI()
        {
            activityPicker = new Picker
            {
                Title = L10n.Localize("SelectActivity"),
                VerticalOptions = LayoutOptions.Center,
            };

            // The picker's bindings resolve against the view model: items come from Activities,
            // each shown by its Name, and the selection goes to SelectedActivity.
            activityPicker.BindingContext = viewModel;
            activityPicker.SetBinding(Picker.ItemsSourceProperty, "Activities");
            activityPicker.ItemDisplayBinding = new Binding("Name");
            activityPicker.SetBinding(Picker.SelectedItemProperty, "SelectedActivity");

            // "D" is the long date pattern of the current culture.
            datePickerStartDate = new DatePicker
            {
                Format = "D",
            };

            // Only the start picker has a handler; a later end date picked below the start is left
            // as is and caught by Validate instead.
            datePickerStartDate.DateSelected += DatePickerStartDate_DateSelected;

            datePickerEndDate = new DatePicker
            {
                Format = "D",
            };

            commentEntry = new Entry
            {
                TextColor = Colors.Black,
            };

            dataEntryScrollView = new ScrollView { };

            StackLayout labelStackLayout = new StackLayout
            {
                Spacing = 3,
                Children =
                {
                    new Label
                    {
                        TextColor = Colors.Black,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = L10n.Localize("SelectStartDate")
                    },
                    datePickerStartDate,
                    new Label
                    {
                        TextColor = Colors.Black,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = L10n.Localize("SelectEndDate")
                    },
                    datePickerEndDate,
                    activityPicker,
                    new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Text = L10n.Localize("EnterComment"),
                        TextColor = Colors.Black,
                    },
                    commentEntry

                }
            };

            dataEntryScrollView.Content = labelStackLayout;

            saveButton = new Button { Text = L10n.Localize("SaveButton")};
            saveButton.Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"];

            cancelButton = new Button { Text = L10n.Localize("CancelButton") };
            cancelButton.Style = (Style)Microsoft.Maui.Controls.Application.Current.Resources["ButtonStyle"];

            // Two equal star columns give the cancel and save buttons half the row width each.
            this.buttonGrid = new Grid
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

            // Add buttons to the grid
            buttonGrid.Add(cancelButton, 0, 0);
            buttonGrid.Add(saveButton, 1, 0);

            saveButton.Clicked += SaveButton_Clicked;
            cancelButton.Clicked += CancelButton_Clicked;

            Content = new StackLayout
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
                            dataEntryScrollView,
                            buttonGrid
                        }
                    }
                }
            };

            // Applied after the full content tree is assigned, so it covers every control built
            // above.
            ThemeHelper.ApplyThemeColors(this.Content);
        }

        /// <summary>
        /// Keeps the range non-empty when the start moves past the end, e.g. end 8 March, start
        /// picked as 10 March: end becomes 10 March.
        /// </summary>
        private void DatePickerStartDate_DateSelected(object? sender, DateChangedEventArgs e)
        {
            if (this.datePickerEndDate.Date < this.datePickerStartDate.Date)
            {
                this.datePickerEndDate.Date = this.datePickerStartDate.Date;
            }
        }

        /// <summary>
        /// Pops only when the Shell has a modal on its stack; the pop is not awaited.
        /// </summary>
        private void CancelButton_Clicked(object? sender, EventArgs e)
        {
            if (Microsoft.Maui.Controls.Shell.Current.Navigation.ModalStack.Any())
            {
                Navigation.PopModalAsync();
            }
        }

        private async void SaveButton_Clicked(object? sender, EventArgs e)
        {
            await this.Save();
        }

        private async Task Save()
        {
            // Validate returns all messages joined with newlines; an empty string means the form
            // passed every check.
            string validationErrors = await Validate();

            if (string.IsNullOrEmpty(validationErrors))
            {
                await SaveLeaveRequestEntry();

            }
            else
            {
                await DisplayAlert(L10n.Localize("Error"), validationErrors, "OK");
            }
        }

        /// <summary>
        /// Chooses create or update by whether the view model carries an existing request; on
        /// success it closes the modal and notifies listeners.
        /// </summary>
        private async Task<bool> SaveLeaveRequestEntry()
        {
            bool saved;

            if (viewModel.LeaveRequest == null)
            {
                // SelectedActivity is non-null here because Validate rejects a missing activity
                // before this runs.
                LeaveRequest leaveRequest = CreateLeaveRequest(viewModel.SelectedActivity.Id, this.commentEntry.Text);
                saved = await new ApprovalService().CreateLeaveRequest(leaveRequest);
            }
            else
            {
                LeaveRequest leaveRequest = UpdateModifiedLeaveRequest();
                saved = await new ApprovalService().UpdateLeaveRequest(leaveRequest);
            }

            // On a failed save the page stays open with the user's input.
            if (saved)
            {
                if (Microsoft.Maui.Controls.Shell.Current.Navigation.ModalStack.Any())
                {
                    await Navigation.PopModalAsync();
                }

                // Sent after the modal is closed so that registered recipients of PoppedMessage
                // can react, e.g. by reloading their list.
                WeakReferenceMessenger.Default.Send(new PoppedMessage(false));
            }

            return saved;

        }

        /// <summary>
        /// Builds a fresh object that keeps the existing Id; dates are taken with whatever time
        /// part the pickers hold, and Created is reset to now.
        /// </summary>
        private LeaveRequest UpdateModifiedLeaveRequest()
        {
            return new LeaveRequest
            {
                Id = viewModel.LeaveRequest.Id,
                StartDate = datePickerStartDate.Date.Value,
                EndDate = datePickerEndDate.Date.Value,
                Comment = commentEntry.Text,
                ActivityId = viewModel.SelectedActivity.Id,
                ApplicationUserId = Preferences.Default.Get<string>("UserId", ""),
                Created = DateTime.Now,
            };
        }

        /// <summary>
        /// A new Guid becomes the Id, and both dates are cut to midnight, so 14:30 on 5 May is
        /// stored as 00:00 on 5 May.
        /// </summary>
        private LeaveRequest CreateLeaveRequest(Guid activityId, string comment)
        {
            return new LeaveRequest
            {
                Id = Guid.NewGuid(),
                StartDate = new DateTime(datePickerStartDate.Date.Value.Year, datePickerStartDate.Date.Value.Month, datePickerStartDate.Date.Value.Day, 0, 0, 0),
                EndDate = new DateTime(datePickerEndDate.Date.Value.Year, datePickerEndDate.Date.Value.Month, datePickerEndDate.Date.Value.Day, 0, 0, 0),
                ActivityId = activityId,
                ApplicationUserId = Preferences.Default.Get<string>("UserId", ""),
                Created = DateTime.Now,
                Comment = comment
            };
        }


        /// <summary>
        /// Collects every failing check rather than stopping at the first, ending each message with
        /// a newline.
        /// </summary>
        private async Task<string> Validate()
        {
            StringBuilder errors = new StringBuilder();

            // With nullable dates the comparison is false if either side is null, so a missing
            // date adds no error here.
            if (this.datePickerEndDate?.Date < this.datePickerStartDate?.Date)
            {
                errors.Append(L10n.Localize("EndDateMustOnOrAfterStartDate") + Environment.NewLine);
            }

            if (this.viewModel?.SelectedActivity == null)
            {
                errors.Append(L10n.Localize("ValidateSelectActivity") + Environment.NewLine);
            }

            // Comments up to 140 characters pass; the localized text is used as a format string
            // that receives the actual length as its first argument.
            if (!string.IsNullOrEmpty(commentEntry?.Text) && commentEntry.Text.Length > 140)
            {
                errors.Append(string.Format($"{L10n.Localize("ValidateComment")}", commentEntry.Text.Length) + Environment.NewLine);
            }

            if (this.leaveRequests != null && this.leaveRequests.Count > 0)
            {
                foreach (LeaveRequest leaveRequest in leaveRequests)
                {
                    // When editing, the request's own entry in the open list is skipped so it
                    // cannot overlap itself.
                    if (this.viewModel?.LeaveRequest != null && this.viewModel.LeaveRequest.Id == leaveRequest.Id)
                    {
                        continue;
                    }

                    // Inclusive range overlap: existing 5–7 May and new 7–9 May overlap, since 7 ≤
                    // 7 and 9 ≥ 5; the loop breaks so the message appears once.
                    if (this.datePickerStartDate.Date <= leaveRequest.EndDate && this.datePickerEndDate?.Date >= leaveRequest.StartDate)
                    {
                        errors.Append(L10n.Localize("ValidateLeaveRequestOverlaps") + Environment.NewLine);
                        break;
                    }
                }
            }

            // A second overlap check, against approved leave, is asked of the service for the
            // chosen range instead of being done on a local list.
            if (datePickerStartDate != null && datePickerEndDate != null)
            {
                ApprovalService service = new ApprovalService();
                var overlappingRequests = await service.GetMyApprovedLeaveRequests(this.datePickerStartDate.Date.Value, this.datePickerEndDate.Date.Value);
                if (overlappingRequests.Any())
                {
                    errors.Append(L10n.Localize("ValidateLeaveRequestOverlapsWithApprovedRequest") + Environment.NewLine);
                }
            }

            return errors.ToString();
        }
    }
}
