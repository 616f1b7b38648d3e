using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Storage;
using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.DataSource.Extensions;
using LanvoLixApp.Model;
using LanvoLixApp.Services;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ApprovedPeriodPage : LanvoLixBasePage
{
    private sealed partial class cz
    {
        internal sealed partial class dd
        {
            /// <summary>
            /// Builds a new view tree on every call, so no project row shares controls with
            /// another.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                var innerParent = new StackLayout { Orientation = StackOrientation.Horizontal };
                root.Children.Add(innerParent);
                var label = new Label { HorizontalOptions = LayoutOptions.Start, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold };
                label.SetBinding(Label.TextProperty, new Binding("DecodedName"));
                innerParent.Children.Add(label);
                // The fixed 42-unit width keeps every project's total the same size at the row's
                // end, so the hour totals line up under each other from row to row.
                var label2 = new Label { HorizontalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.End, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, WidthRequest = 42.0 };
                label2.SetBinding(Label.TextProperty, new Binding("ProjectTotalTime"));
                innerParent.Children.Add(label2);
                var stackLayout = new StackLayout { Orientation = StackOrientation.Vertical };
                stackLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Activities"));
                // Each entry in Activities is built with de's template, nested below the project's
                // header row.
                BindableLayout.SetItemTemplate(stackLayout, new DataTemplate(new de().LoadDataTemplate));
                root.Children.Add(stackLayout);
                return root;
            }
        }
    }
}
