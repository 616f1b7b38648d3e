/*
 * Passes one bool through the toolkit's ValueChangedMessage base, which exposes it as Value; the
 * constructor only forwards it.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LanvoLix.MAUI.App.Services.Messages
{
    public class ToggleDropdownMessage : ValueChangedMessage<bool>
    {
        #region Constructor
        public ToggleDropdownMessage(bool shouldShowDropdown) : base(shouldShowDropdown)
        { 
        }
        #endregion

    }
}
