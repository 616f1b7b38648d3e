/*
 * Pushes a NoInternetPage modal whenever MAUI reports network access other than full Internet. It
 * checks once at Start and again on every connectivity change. Two flags limit it: _navBusy blocks
 * overlapping pushes while one is queued, and _modalShown blocks repeats until ResetModalFlag is
 * called.
 */
using Microsoft.Maui.Networking;

namespace LanvoLix.MAUI.App.Utilities;

public sealed class ConnectivityWatcher
{
    private bool _modalShown;

    public void Start()
    {
        // initial + future changes
        Handle(Connectivity.Current.NetworkAccess);
        Connectivity.ConnectivityChanged += (_, e) => Handle(e.NetworkAccess);
    }

    private void Handle(NetworkAccess access)
    {
         if (access != NetworkAccess.Internet)
             ShowNoInternetModal();
    }

    private bool _navBusy;
    void ShowNoInternetModal()
    {
        // _navBusy is cleared in the finally block whatever the outcome. _modalShown stays set
        // even when no page was available or the push threw, and only ResetModalFlag clears it.
        if (_modalShown || _navBusy) return;
        _modalShown = true;
        _navBusy = true;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                var nav = Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation;
                if (nav == null) return;                       // no page yet
                if (nav.ModalStack.OfType<NoInternetPage>().Any()) return; // already showing

                try { await nav.PushModalAsync(new NoInternetPage(), true); }
                catch (InvalidOperationException) { /* already moving; ignore */ }
            }
            finally { _navBusy = false; }
        });
    }
    public ConnectivityWatcher()
    {
    }
    public void ResetModalFlag() => _modalShown = false;
}
