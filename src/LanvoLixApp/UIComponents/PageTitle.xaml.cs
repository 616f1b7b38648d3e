/*
 * Loads a title view whose layout is defined entirely in its XAML markup.
 */
using Microsoft.Maui.Graphics;

namespace LanvoLixApp.UIComponents;

public partial class PageTitle : ContentView
{
	public PageTitle()
	{
        InitializeComponent();
    }
}
