/*
 * Loads the modal variant of the title view from its XAML markup.
 */
using Microsoft.Maui.Graphics;

namespace LanvoLixApp.UIComponents;

public partial class PageTitleModal : ContentView
{
	public PageTitleModal()
	{
        InitializeComponent();
    }
}
