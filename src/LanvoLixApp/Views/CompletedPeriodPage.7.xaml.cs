using Microsoft.Maui;
using Microsoft.Maui.Controls;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views
{
    public partial class CompletedPeriodPage : LanvoLixBasePage
    {
        private sealed partial class PeriodTemplate
        {
            internal sealed partial class ActivityGroupTemplate
            {
                internal sealed partial class ActivityTotalTemplate
                {
                    /// <summary>
                    /// Builds a fresh view tree on every call, so rows never share controls. The
                    /// bindings below resolve against an ActivityTotal set as each row's
                    /// BindingContext.
                    /// </summary>
                    internal object LoadDataTemplate()
                    {
                        Label separatorLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                            Text = " - "
                        };
                        Grid.SetColumn(separatorLabel, 0);

                        Label nameLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                        };
                        Grid.SetColumn(nameLabel, 1);
                        nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(ActivityTotal.DecodedName)));

                        // The fixed 42-unit width with end-aligned text gives every row's total
                        // the same right edge, so totals line up down the list whatever the
                        // activity name's length.
                        Label totalTimeLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.End,
                            HorizontalTextAlignment = TextAlignment.End,
                            WidthRequest = 42.0,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                        };
                        // The total uses a larger named size than the dash and name so the time
                        // stands out on the line.
                        totalTimeLabel.SetBinding(Label.TextProperty, new Binding(nameof(ActivityTotal.TotalTime)));

                        StackLayout rowLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal
                        };
                        // Children are laid out left to right in insertion order: dash, name, then
                        // total.
                        rowLayout.Children.Add(separatorLabel);
                        rowLayout.Children.Add(nameLabel);
                        rowLayout.Children.Add(totalTimeLabel);

                        StackLayout rootLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical
                        };
                        rootLayout.Children.Add(rowLayout);

                        return rootLayout;
                    }
                }
            }
        }
    }
}
