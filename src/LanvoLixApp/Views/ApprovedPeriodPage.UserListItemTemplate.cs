/*
 * Builds, in code, the row template for each user in the approved-period list. Each row has a
 * header (user name, contract hours, total time and a read-only approved checkbox) and a details
 * grid that shows only while the item's IsSelected is true. The details grid holds two bindable
 * stacks whose item templates call back into the page through root, so the child rows come from
 * the page's own template methods. Each row registers its named elements in its own NameScope, and
 * it looks up resources on the page before the application.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views
{
	public partial class ApprovedPeriodPage : LanvoLixBasePage
	{
		/// <summary>
		/// root must be set before LoadDataTemplate runs, because FindResource and the nested
		/// templates both read it.
		/// </summary>
		private object LoadUserItemTemplate() => new UserListItemTemplate { root = this }.LoadDataTemplate();

		private sealed class ParentProjectTemplate
		{
			internal object root;
			/// <summary>
			/// The explicit cast throws if root is not an ApprovedPeriodPage.
			/// </summary>
			internal object LoadDataTemplate() => ((ApprovedPeriodPage)root).CreateParentProjectTemplateContent();
		}

		private sealed class ProjectTemplate
		{
			internal object root;
			internal object LoadDataTemplate() => ((ApprovedPeriodPage)root).CreateProjectTotalTemplate();
		}

		private sealed partial class UserListItemTemplate
		{
			internal object root;

			internal object LoadDataTemplate()
			{
				// Each call builds a new tree, so every list item gets its own controls and its
				// own name scope.
				ContentView view = new ContentView();
				NameScope nameScope = new NameScope();
				NameScope.SetNameScope(view, nameScope);

				StackLayout itemLayout = new StackLayout
				{
					VerticalOptions = LayoutOptions.Start
				};
				// The converter is looked up once when the row is built; it maps the item's
				// IsSelected value to the row's background color.
				itemLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("boolToColor")));

				Grid headerGrid = new Grid();
				// The star widths add up to 100, so the columns get 56%, 20% and 24% of the width.
				// For example, a 400-wide row gives columns of 224, 80 and 96.
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56.0, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20.0, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24.0, GridUnitType.Star) });

				StackLayout userLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetColumn(userLayout, 0);

				Label labelUserName = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center
				};
				labelUserName.SetBinding(Label.TextProperty, "UserName");
				RegisterName(nameScope, "LabelUserName", labelUserName);
				userLayout.Children.Add(labelUserName);

				Label labelContractHours = new Label
				{
					HorizontalTextAlignment = TextAlignment.Start,
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					VerticalTextAlignment = TextAlignment.Center
				};
				labelContractHours.SetBinding(Label.TextProperty, "ContractHours");
				RegisterName(nameScope, "LabelContractHours", labelContractHours);
				userLayout.Children.Add(labelContractHours);
				headerGrid.Children.Add(userLayout);

				Label labelProjectTotalTime = new Label
				{
					LineBreakMode = LineBreakMode.NoWrap,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalOptions = LayoutOptions.End,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetColumn(labelProjectTotalTime, 1);
				labelProjectTotalTime.SetBinding(Label.TextProperty, "ProjectTotalTime");
				RegisterName(nameScope, "LabelProjectTotalTime", labelProjectTotalTime);
				headerGrid.Children.Add(labelProjectTotalTime);

				CheckBox checkboxApproved = new CheckBox
				{
					Color = Colors.Green,
					IsEnabled = false,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetColumn(checkboxApproved, 2);
				checkboxApproved.SetBinding(CheckBox.IsCheckedProperty, "Approved");
				RegisterName(nameScope, "CheckboxApproved", checkboxApproved);
				headerGrid.Children.Add(checkboxApproved);
				itemLayout.Children.Add(headerGrid);

				// Row 0 holds the parent projects and row 1 holds the projects, each sized to its
				// content in one shared column.
				Grid gridHoursTotal = new Grid
				{
					VerticalOptions = LayoutOptions.End,
					RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
				};
				// Only an item whose IsSelected is true shows its project breakdown; other items
				// show just the header.
				gridHoursTotal.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
				gridHoursTotal.ColumnDefinitions.Add(new ColumnDefinition());
				RegisterName(nameScope, "GridHoursTotal", gridHoursTotal);

				StackLayout parentProjectsLayout = new StackLayout
				{
					Spacing = 0.0
				};
				Grid.SetColumn(parentProjectsLayout, 0);
				parentProjectsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ParentProjects");
				ParentProjectTemplate parentProjectTemplate = new ParentProjectTemplate();
				parentProjectTemplate.root = root;
				// The DataTemplate calls this factory once for each entry in ParentProjects. The
				// factory passes the call to the page, so the page decides how each entry looks.
				BindableLayout.SetItemTemplate(parentProjectsLayout, new DataTemplate(parentProjectTemplate.LoadDataTemplate));
				gridHoursTotal.Children.Add(parentProjectsLayout);

				StackLayout projectsLayout = new StackLayout
				{
					Spacing = 0.0
				};
				Grid.SetColumn(projectsLayout, 0);
				Grid.SetRow(projectsLayout, 1);
				projectsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Projects");
				ProjectTemplate projectTemplate = new ProjectTemplate();
				projectTemplate.root = root;
				// This works the same way as the parent projects, but for Projects in row 1.
				BindableLayout.SetItemTemplate(projectsLayout, new DataTemplate(projectTemplate.LoadDataTemplate));
				gridHoursTotal.Children.Add(projectsLayout);
				itemLayout.Children.Add(gridHoursTotal);

				LanvoLixViewCell viewCell = new LanvoLixViewCell();
				viewCell.Content = itemLayout;

				StackLayout outerLayout = new StackLayout();
				outerLayout.Children.Add(viewCell);

				// A 1-high line under each item, colored from the SeparatorColor resource.
				BoxView separator = new BoxView
				{
					HeightRequest = 1.0,
					BackgroundColor = (Color)FindResource("SeparatorColor"),
					HorizontalOptions = LayoutOptions.Fill
				};
				outerLayout.Children.Add(separator);

				view.Content = outerLayout;
				return view;
			}

			/// <summary>
			/// StyleId is filled in only when it is still null, so a StyleId set earlier is kept.
			/// </summary>
			private static void RegisterName(NameScope nameScope, string name, Element element)
			{
				((INameScope)nameScope).RegisterName(name, element);
				if (element.StyleId == null)
				{
					element.StyleId = name;
				}
			}

			/// <summary>
			/// A key found in the page's own Resources takes precedence over the same key at
			/// application level. The page is checked only when root is a VisualElement.
			/// </summary>
			private object FindResource(string key)
			{
				if (root is VisualElement element && element.Resources.TryGetValue(key, out object value))
				{
					return value;
				}
				// This fallback needs Application.Current to be set when the template is built.
				return Application.Current.Resources[key];
			}
		}
	}
}
