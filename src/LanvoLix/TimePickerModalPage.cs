/*
 * Shows a modal page where the user picks a time and hands the choice back through a task.
 * ShowAsync pushes the page and returns that task at once. The task completes when OK supplies the
 * picker's time or Cancel supplies null, and that first tap also pops the modal. Because the
 * result can be set only once, each instance serves a single pick.
 */
#pragma warning disable CS8602 
using Microsoft.Maui.Controls.Shapes;
using LanvoLix.MAUI.App.Utilities;
using LanvoLixApp.UIComponents;

namespace LanvoLix;

public class TimePickerModalPage : LanvoLixBasePage
{
    private readonly TimePicker _picker;
    /// <summary>
    /// Completes once with the chosen time or null; later ShowAsync calls on the same instance
    /// return this already-finished task.
    /// </summary>
    private readonly TaskCompletionSource<TimeSpan?> _tcs = new();

    public TimePickerModalPage(TimeSpan initialTime)
    {
        Title = L10n.Localize("EnterStartTime");

        _picker = new TimePicker
        {
            Time = initialTime,
            BackgroundColor = Colors.White,
            TextColor = Colors.Black
        };

        var okButton = new Button { Text = L10n.Localize("Ok") };
        var cancelButton = new Button { Text = L10n.Localize("Cancel") };

        okButton.Clicked += async (_, __) =>
        {
            // The result is set before popping so the awaiting caller resumes even if the pop
            // throws; only the first tap sets it and pops, so a second tap does nothing.
            if (_tcs.TrySetResult(_picker.Time))
                await Navigation.PopModalAsync();
        };

        // Null lets the caller tell a cancellation apart from any chosen time, including midnight;
        // the same first-tap guard as OK applies.
        cancelButton.Clicked += async (_, __) =>
        {
            if (_tcs.TrySetResult(null))
                await Navigation.PopModalAsync();
        };

        var layout = new StackLayout
        {
            Children =
                {
                    new Label { Text = L10n.Localize("EnterStartTime"), TextColor = Colors.Black, HorizontalTextAlignment = TextAlignment.Start },
                    _picker
                }
        };

        // Two equal star columns split the width evenly, placing Cancel left and OK right.
        var buttonGrid = new Grid
        {
            Padding = new Thickness(5),
            ColumnSpacing = 10,
            RowDefinitions = { new RowDefinition { Height = GridLength.Auto }
            },
            ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) }
    }
        };

        buttonGrid.Add(cancelButton, 0, 0);
        buttonGrid.Add(okButton, 1, 0);

        var scrollView = new ScrollView();
        var mainLayout = new StackLayout
        {
            Padding = 0,
            Children =
                {
                    new PageTitleModal { HorizontalOptions = LayoutOptions.Fill
},
                    new StackLayout
                    {
                        BackgroundColor = Colors.White,
                        Padding = new Thickness(10, 40, 10, 10),
                        VerticalOptions = LayoutOptions.Start,
                        Children = { layout, buttonGrid }
                    }
                }
        };

        scrollView.Content = mainLayout;
        Content = GetOverlayLoadingIndicator(scrollView);
        // Theme colors are applied after Content is assigned, so they reach the whole tree
        // returned by the overlay wrapper.
        ThemeHelper.ApplyThemeColors(Content);
    }

    public Task<TimeSpan?> ShowAsync(INavigation nav)
    {
        // The push is dispatched to the main thread and not awaited, so the returned task finishes
        // on a button tap, not when the page appears.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await nav.PushModalAsync(this);
        });

        return _tcs.Task;
    }
}
