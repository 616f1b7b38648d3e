// Stands in for the phone's named font sizes (FontSize="Large", Device.GetNamedSize), with Android's sizes.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace DeviceStub;

sealed class NamedFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 14,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}
