/*
 * Builds the row template for the completed-period list in code, and resolves the resources that
 * row needs. LoadCompletedPeriodTemplate nests a header grid and a breakdown grid inside a cell
 * with a separator below. Its bindings resolve against each row's data context. The parent-project
 * and project lists are handed to LoadParentProjectTotalTemplate and LoadProjectTotalTemplate.
 * FindStaticResource supplies the background converter and the separator color.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using LanvoLix.Models;
using LanvoLixApp.UIComponents;
using LanvoLixApp.Utilities;

namespace LanvoLixApp.Views
{
	public partial class CompletedPeriodPage :LanvoLixBasePage
	{
		/// <summary>
		/// Builds one completed-period row in code: a header grid with checkmark, date range and
		/// total hours, and below it the per-parent-project and per-lanvolix, which show only
		/// while the row's IsSelected is true.
		/// </summary>
		private object LoadCompletedPeriodTemplate()
		{
			// IsEnabled false keeps the user from toggling it, so the box only shows the bound
			// Completed value.
			var checkboxCompleted = new CheckBox
			{
				StyleId = "CheckboxCompleted",
				Color = Colors.Green,
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetColumn(checkboxCompleted, 0);
			checkboxCompleted.SetBinding(CheckBox.IsCheckedProperty, new Binding("Completed"));

			var labelPeriod = new Label
			{
				StyleId = "LabelPeriod",
				LineBreakMode = LineBreakMode.NoWrap,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(labelPeriod, 1);
			labelPeriod.SetBinding(Label.TextProperty, new Binding("FormattedDateRange"));

			var totalHours = new Label
			{
				StyleId = "TotalHours",
				HorizontalOptions = LayoutOptions.End,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(totalHours, 2);
			totalHours.SetBinding(Label.TextProperty, new Binding("TotalHours"));

			var headerGrid = new Grid();
			// The star weights 20, 56 and 24 add up to 100, so the columns split the width by
			// percentage; at 300 px wide that gives 60, 168 and 72 px.
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56, GridUnitType.Star) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24, GridUnitType.Star) });
			headerGrid.Children.Add(checkboxCompleted);
			headerGrid.Children.Add(labelPeriod);
			headerGrid.Children.Add(totalHours);

			var parentProjectsLayout = new StackLayout { Spacing = 0 };
			Grid.SetColumn(parentProjectsLayout, 0);
			parentProjectsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ParentProjects"));
			// The DataTemplate calls the loader once per item, so every parent project gets its
			// own freshly built views.
			BindableLayout.SetItemTemplate(parentProjectsLayout, new DataTemplate(LoadParentProjectTotalTemplate));

			var projectsLayout = new StackLayout { Spacing = 0 };
			Grid.SetColumn(projectsLayout, 0);
			Grid.SetRow(projectsLayout, 1);
			// Each list rebuilds its children whenever the bound collection is replaced or raises
			// change notifications.
			projectsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Projects"));
			BindableLayout.SetItemTemplate(projectsLayout, new DataTemplate(LoadProjectTotalTemplate));

			var gridHoursTotal = new Grid
			{
				StyleId = "GridHoursTotal",
				VerticalOptions = LayoutOptions.End,
				RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
			};
			gridHoursTotal.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
			// Both layouts sit in the single column 0, the projects in the row under the parent
			// projects.
			gridHoursTotal.ColumnDefinitions.Add(new ColumnDefinition());
			gridHoursTotal.Children.Add(parentProjectsLayout);
			gridHoursTotal.Children.Add(projectsLayout);

			var itemLayout = new StackLayout { VerticalOptions = LayoutOptions.Start };
			// The cast runs as soon as the template is built, so a resource under this key that is
			// not an IValueConverter throws InvalidCastException; a null result passes the cast
			// unchanged.
			itemLayout.SetBinding(VisualElement.BackgroundColorProperty,
				new Binding("IsSelected", converter: (IValueConverter)FindStaticResource("boolToColor")));
			itemLayout.Children.Add(headerGrid);
			itemLayout.Children.Add(gridHoursTotal);

			var viewCell = new LanvoLixViewCell { Content = itemLayout };

			var separator = new BoxView
			{
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.Fill
			};
			// SetValue stores the color once per template instance rather than binding it, so
			// later changes to the resource are not picked up.
			separator.SetValue(VisualElement.BackgroundColorProperty, FindStaticResource("SeparatorColor"));

			var outerLayout = new StackLayout();
			outerLayout.Children.Add(viewCell);
			outerLayout.Children.Add(separator);

			var templateRoot = new ContentView { Content = outerLayout };

			// Every call creates a new scope on its own root, so the same four names can be
			// registered in every row without clashing.
			var nameScope = new NameScope();
			NameScope.SetNameScope(templateRoot, nameScope);
			((INameScope)nameScope).RegisterName("CheckboxCompleted", checkboxCompleted);
			((INameScope)nameScope).RegisterName("LabelPeriod", labelPeriod);
			((INameScope)nameScope).RegisterName("TotalHours", totalHours);
			((INameScope)nameScope).RegisterName("GridHoursTotal", gridHoursTotal);

			return templateRoot;
		}

		/// <summary>
		/// Page resources are checked before application resources, so a page key shadows an
		/// application key with the same name; null is returned when neither has it.
		/// </summary>
		private object FindStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
			{
				return appValue;
			}

			return null;
		}
	}
}
