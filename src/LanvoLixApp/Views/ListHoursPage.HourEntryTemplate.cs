/*
 * Builds the visual tree for one hour entry on ListHoursPage: an HourEntryCell stacked above a
 * one-unit-high separator line, wrapped in a ContentView. The separator color comes from the
 * "SeparatorColor" resource, looked up in the page's resources before the application's.
 */
using global::Microsoft.Maui.Controls;

namespace LanvoLixApp.Views {
    
    public partial class ListHoursPage : global::LanvoLixApp.UIComponents.LanvoLixBasePage {
        
        private sealed partial class HourEntryTemplate {

            private readonly ListHoursPage root;

            public HourEntryTemplate(ListHoursPage root) {
                this.root = root;
            }

            /// <summary>
            /// Creates new controls on every call, so no two items share the same views.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new global::LanvoLixApp.UIComponents.HourEntryCell();
                var separator = new global::Microsoft.Maui.Controls.BoxView();
                var stack = new global::Microsoft.Maui.Controls.StackLayout();
                var container = new global::Microsoft.Maui.Controls.ContentView();

                // Added before the separator, so the line sits below the cell.
                stack.Children.Add(cell);

                separator.HeightRequest = 1d;
                object separatorColor = null;
                // A page-level "SeparatorColor" wins over the application one; separatorColor
                // stays null when neither lookup finds the key.
                if (root is global::Microsoft.Maui.Controls.VisualElement page
                    && page.Resources.TryGetValue("SeparatorColor", out var pageColor))
                    separatorColor = pageColor;
                else
                    global::Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue("SeparatorColor", out separatorColor);
                separator.SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, separatorColor);
                separator.HorizontalOptions = global::Microsoft.Maui.Controls.LayoutOptions.Fill;
                stack.Children.Add(separator);

                container.Content = stack;
                return container;
            }
        }
    }
}
