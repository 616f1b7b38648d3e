/*
 * A CommunityToolkit value-changed message that carries a string and a settable SelectedDate.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LanvoLix.MAUI.App.Utilities;
internal class HourEntrySavedMessage : ValueChangedMessage<string>
{
    public HourEntrySavedMessage(string value) : base(value)
    {
    }

    public DateTime SelectedDate { get; set; }
}
