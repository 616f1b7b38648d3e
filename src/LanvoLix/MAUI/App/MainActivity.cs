/*
 * Gates app start on connectivity. StartupActivity is the launcher entry and checks whether the
 * active network is connected (and, on newer systems, validated). If the check passes, it starts
 * MainActivity, the MAUI host, and finishes. Otherwise it shows a blocking dialog: Retry runs the
 * check again, and Close ends the process. MainActivity only changes window styling after the MAUI
 * base setup.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using LanvoLix.MAUI.App.Handlers;
using LanvoLixApp.Enum;
using System.Net.NetworkInformation;

namespace LanvoLix.MAUI.App;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Passes 0 as the window animation style resource.
        Window.SetWindowAnimations(0);

        Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#2b3c62")); // theme color
        // The status bar and the navigation bar get the same parsed color.
        Window.SetNavigationBarColor(Android.Graphics.Color.ParseColor("#2b3c62"));
    }
}

/// <summary>
/// NoHistory keeps this gate out of the back stack, so pressing Back in MainActivity does not
/// return here.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, NoHistory = true, Exported = true)]
public class StartupActivity : AppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var root = new Android.Widget.FrameLayout(this);
        SetContentView(root);

        if (IsOnlineAndValidated())
        {
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish(); return;
        }
        // The dialog cannot be cancelled, so only its two buttons leave it. Retry starts
        // MainActivity if the check now passes. Otherwise Recreate runs OnCreate again, which
        // repeats the check and shows a fresh dialog.
        new AndroidX.AppCompat.App.AlertDialog.Builder(this).SetTitle(L10n.Localize("NoInternet")).SetMessage(L10n.Localize("NoInternetDescription")).SetCancelable(false)
            .SetPositiveButton(L10n.Localize("Close"), (s, e) => { 
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    FinishAndRemoveTask();  // closes all activities & removes from recents.
                }
                else
                {
                    Finish();
                }
                // After the activity finishes, the process is ended with exit code 0.
                Java.Lang.JavaSystem.Exit(0);
            })
            .SetNegativeButton(L10n.Localize("Retry"), (s, e) => { if (IsOnlineAndValidated()) { StartActivity(new Intent(this, typeof(MainActivity))); Finish(); } else Recreate(); })
            .Show();
    }

    private bool IsOnlineAndValidated()
    {
        var cm = (ConnectivityManager)GetSystemService(ConnectivityService);
        if (cm == null) return false;

        // From API 23 the active network must offer Internet and also be Validated. A missing
        // active network or missing capabilities gives false. Older versions only need the legacy
        // network info to report connected.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
        {
            var network = cm.ActiveNetwork;
            var caps = network == null ? null : cm.GetNetworkCapabilities(network);

            return caps?.HasCapability(NetCapability.Internet) == true
                   && caps.HasCapability(NetCapability.Validated);
        }
        else
        {
            var info = cm.ActiveNetworkInfo;
            return info != null && info.IsConnected;
        }
    }
}
