/*
 * Collects a password for the try-out flow, checks it against length, digit, symbol and
 * upper/lower-case rules, and shows a localized line for each failed rule. The flow's TryOutInfo
 * comes either from the constructor argument or from the shared static on NavigationService. A
 * valid password is stored on it, written back to that static, and the shell goes to the
 * "tryoutdefineprojects" route.
 */
using System;
using System.Linq;
using EzPasswordValidator.Checks;
using EzPasswordValidator.Validators;
using Microsoft.Maui.Controls.Xaml;
using LanvoLix;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;
using LanvoLix.MAUI.App.Services;
using System.Diagnostics.CodeAnalysis;

namespace LanvoLixApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TryOutNextPage : LanvoLixBasePage
{
    /// <summary>
    /// Flow data shared with the other try-out pages; only Password is set here.
    /// </summary>
    private TryOutInfo TryOutInfo;
    
    public TryOutNextPage()
    {
        InitializeComponent();

        // On small devices the header image is hidden to leave room for the form.
        if (Utilities.Utilities.IsASmallDevice())
        {
            HeaderImage.IsVisible = false;
        }
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS &&
            !Utilities.Utilities.IsASmallDevice())
        {
            ButtonNext.Margin = new Thickness(6, 6, 6, 30);
        }
        
        // The parameterless constructor picks up the flow data from the shared static so it
        // continues with the values set by earlier steps.
        TryOutInfo = LanvoLix.MAUI.App.Services.NavigationService.TryOutInfo;
        BindingContext = new TryOutNextViewModel();
    }

    public TryOutNextPage(TryOutInfo tryOutInfo)
    {
        InitializeComponent();

        TryOutInfo = tryOutInfo;

        if (Utilities.Utilities.IsASmallDevice())
        {
            HeaderImage.IsVisible = false;
        }
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS &&
            !Utilities.Utilities.IsASmallDevice())
        {
            ButtonNext.Margin = new Thickness(6, 6, 6, 30);
        }
        
        BindingContext = new TryOutNextViewModel();
    }

    private void NextButton_Clicked(object sender, EventArgs e)
    {
        // Cleared first so each click shows only the failures of the current attempt.
        ValidationErrors.Text = "";
        bool validationOk = true;
        
        // For example, "abc" is shorter than 6 and has no digit, symbol or capital, so it fails
        // all four checks and gets four message lines.
        PasswordValidator passwordValidator = new PasswordValidator(
            CheckTypes.Length | CheckTypes.Numbers | CheckTypes.Symbols | CheckTypes.CaseUpperLower);
        passwordValidator.SetLengthBounds(6, 60);

        // A null or empty password gets only the "required" message and is never passed to the
        // validator.
        if (string.IsNullOrEmpty(Password.Text))
        {
            ValidationErrors.Text = L10n.Localize("PasswordRequired") +
                                    System.Environment.NewLine;
            validationOk = false;
        }
        else if (!passwordValidator.Validate(Password.Text))
        {
            foreach (var failedCheck in passwordValidator.FailedChecks)
            {
                // Matches on the check's enum name, so a name not listed here adds no message.
                switch (failedCheck.ToString())
                {
                    case "Length":
                        ValidationErrors.Text = ValidationErrors.Text + 
                                                L10n.Localize("PasswordValidationLength") +  
                                                System.Environment.NewLine;
                        break;
                    case "Numbers":
                        ValidationErrors.Text = ValidationErrors.Text +
                                                L10n.Localize("PasswordValidationIncludeNumber") + 
                                                System.Environment.NewLine;
                        break;
                    case "CaseUpperLower":
                        ValidationErrors.Text = ValidationErrors.Text + 
                                                L10n.Localize("PasswordValidationUpperLowerCase") + 
                                                System.Environment.NewLine;
                        break;
                    case "Symbols":
                        ValidationErrors.Text = ValidationErrors.Text +
                                                L10n.Localize("PasswordValidationNonAlphaNumericChar") +
                                                System.Environment.NewLine;
                        break;
                    default:
                        break;
                }
            }

            validationOk = false;
        }

        if (validationOk)
        {
            TryOutInfo.Password = Password.Text;

            // Navigation and the write-back to the shared static happen only when the first
            // window's page is AppShell.
            if (Application.Current?.Windows.FirstOrDefault()?.Page is AppShell shell)
            {
                LanvoLix.MAUI.App.Services.NavigationService.TryOutInfo = TryOutInfo;
                // Not awaited, so the handler returns before navigation completes.
                Shell.Current.GoToAsync("tryoutdefineprojects");
            }
        }
    }

    private void ShowPassword_Toggled(object sender, ToggledEventArgs e)
    {
        // Password masking is the inverse of the switch, so switching it on shows plain text.
        Password.IsPassword = ! ShowPassword.IsToggled;
    }
}
