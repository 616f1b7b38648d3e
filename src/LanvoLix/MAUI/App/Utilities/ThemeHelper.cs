/*
 * Binds light and dark colors onto a MAUI view tree with SetAppThemeColor, so each control follows
 * the app theme when it changes. A type switch sets properties for the first matching control
 * type. Later checks then walk into Layout children and ScrollView content, while Border walks
 * into its Content inside the switch. Every pair lists the light value first and the dark value
 * second. The near-black #FF202020 serves text, strokes and tracks in light mode.
 */
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Picker;

using Colors = Microsoft.Maui.Graphics.Colors;

namespace LanvoLix.MAUI.App.Utilities
{
    static class ThemeHelper
    {
        #region Public Methods
        /// <summary>
        /// Only views already in the tree are visited, so controls added later need their own call.
        /// A null view matches no case and no recursion check, so it returns at once.
        /// </summary>
        public static void ApplyThemeColors(this IView view)
        {
            // Despite its name, this color is also used for text, checkbox marks and slider
            // tracks, and it is parsed again on every recursive call.
            var borderColor = Color.FromArgb("#FF202020");
            // Apply colors based on view type
            switch (view)
            {
                // Only the first matching case runs, so a type that fits two cases gets only the
                // earlier one's colors; keep derived types above their bases.
                case Label label:
                    label.SetAppThemeColor(Microsoft.Maui.Controls.Label.TextColorProperty, borderColor, Colors.White);
                    break;

                case Microsoft.Maui.Controls.DatePicker datePicker:
                    datePicker.SetAppThemeColor(Microsoft.Maui.Controls.DatePicker.TextColorProperty, borderColor, Colors.White);
                    datePicker.SetAppThemeColor(Microsoft.Maui.Controls.DatePicker.BackgroundColorProperty, Colors.White, Colors.Black);
                    break;

                case Microsoft.Maui.Controls.TimePicker timePicker:
                    timePicker.SetAppThemeColor(Microsoft.Maui.Controls.TimePicker.TextColorProperty, borderColor, Colors.White);
                    timePicker.SetAppThemeColor(Microsoft.Maui.Controls.TimePicker.BackgroundColorProperty, Colors.White, Colors.Black);
                    break;

                case Microsoft.Maui.Controls.Picker picker:
                    // The title uses pure black in light mode, not the near-black used for the
                    // selected text.
                    picker.SetAppThemeColor(Microsoft.Maui.Controls.Picker.TitleColorProperty, Colors.Black, Colors.White);
                    picker.SetAppThemeColor(Microsoft.Maui.Controls.Picker.TextColorProperty, borderColor, Colors.White);
                    picker.SetAppThemeColor(Microsoft.Maui.Controls.Picker.BackgroundColorProperty, Colors.White, Colors.Black);
                    break;

                case SfComboBox comboBox:
                    // The Syncfusion combo box is colored through SfDropdownEntry's bindable
                    // properties, with a dark gray placeholder in light mode.
                    comboBox.SetAppThemeColor(SfDropdownEntry.TextColorProperty, borderColor, Colors.White);
                    comboBox.SetAppThemeColor(SfDropdownEntry.PlaceholderColorProperty, Colors.DarkGray, Colors.White);
                    break;

                case Microsoft.Maui.Controls.Entry entry:
                    entry.SetAppThemeColor(Microsoft.Maui.Controls.Entry.TextColorProperty, borderColor, Colors.White);
                    entry.SetAppThemeColor(Microsoft.Maui.Controls.Entry.BackgroundColorProperty, Colors.White, Colors.Black);
                    break;

                case Microsoft.Maui.Controls.RadioButton radio:
                    // In dark mode the background becomes the near-black value rather than pure
                    // black, unlike the other controls here.
                    radio.SetAppThemeColor(Microsoft.Maui.Controls.RadioButton.BackgroundColorProperty, Colors.White, borderColor);
                    radio.SetAppThemeColor(Microsoft.Maui.Controls.RadioButton.TextColorProperty, borderColor, Colors.White);
                    radio.SetAppThemeColor(Microsoft.Maui.Controls.RadioButton.BorderColorProperty, borderColor, Colors.White);
                    break;

                // Content is reached only through the nested call below; a null Content returns
                // without effect.
                case Border border:
                    border.SetAppThemeColor(Microsoft.Maui.Controls.Border.StrokeProperty, borderColor, Colors.White);
                    border.SetAppThemeColor(Microsoft.Maui.Controls.Border.BackgroundProperty, Colors.White, Colors.Black);
                    // Recursively apply to child content
                    ApplyThemeColors(border.Content);
                    break;

                case BoxView boxView:
                    boxView.SetAppThemeColor(Microsoft.Maui.Controls.BoxView.ColorProperty, borderColor, Colors.White);
                    boxView.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Colors.White, Colors.Black);
                    break;

                // Only the background is set, and this walk never enters the items, so templated
                // item views get no colors from it.
                case Microsoft.Maui.Controls.CollectionView collectionView:
                    collectionView.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Colors.White, Colors.Black);
                    break;

                case Microsoft.Maui.Controls.ActivityIndicator activityIndicator:
                    activityIndicator.SetAppThemeColor(Microsoft.Maui.Controls.ActivityIndicator.ColorProperty, borderColor, Colors.White);
                    break;

                case Microsoft.Maui.Controls.ProgressBar progressBar:
                    progressBar.SetAppThemeColor(Microsoft.Maui.Controls.ProgressBar.ProgressColorProperty, borderColor, Colors.White);
                    break;

                case Microsoft.Maui.Controls.Slider slider:
                    // Both tracks get the same color, so the filled and unfilled parts of the
                    // slider look alike in either theme.
                    slider.SetAppThemeColor(Microsoft.Maui.Controls.Slider.MinimumTrackColorProperty, borderColor, Colors.White);
                    slider.SetAppThemeColor(Microsoft.Maui.Controls.Slider.MaximumTrackColorProperty, borderColor, Colors.White);
                    break;

                case Microsoft.Maui.Controls.CheckBox checkBox:
                    checkBox.SetAppThemeColor(Microsoft.Maui.Controls.CheckBox.ColorProperty, borderColor, Colors.White);
                    break;

                case Microsoft.Maui.Controls.SearchBar searchBar:
                    searchBar.SetAppThemeColor(Microsoft.Maui.Controls.SearchBar.TextColorProperty, borderColor, Colors.White);
                    break;

                case Microsoft.Maui.Controls.Editor editor:
                    editor.SetAppThemeColor(Microsoft.Maui.Controls.Editor.TextColorProperty, borderColor, Colors.White);
                    break;
            }

            // Recurse into layout children
            if (view is Microsoft.Maui.Controls.Layout layout)
            {
                // This runs after the switch, so a Layout, which matches no case itself, still has
                // its children visited depth-first. For example, in a Grid holding a Border
                // holding a Label, the Label is colored two calls down.
                foreach (var child in layout.Children)
                {
                    ApplyThemeColors(child);
                }
            }

            // Recurse into ScrollView content
            if (view is ScrollView scrollView)
            {
                // ScrollView lists its content through the Compatibility Layout's Children, typed
                // as Element, hence both casts.
                foreach (var child in ((Microsoft.Maui.Controls.Compatibility.Layout)scrollView).Children)
                {
                    ApplyThemeColors((IView)child);
                }
            }
        }
        #endregion
    }
}
