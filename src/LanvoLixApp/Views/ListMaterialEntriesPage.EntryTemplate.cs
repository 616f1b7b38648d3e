/*
 * Builds in code the visual tree for one material entry: a root view carrying its own name scope,
 * a cell with a two-column header, optional activity and description lines, a three-column footer,
 * and a one-unit separator below. LoadDataTemplate creates every element and binds it to
 * MaterialsEntry properties. It passes each named element through RegisterTemplateName so the
 * element can be found by name in that item's scope. Converters and the separator color come from
 * GetTemplateResource, which checks the page's resources before the application's. Each call
 * builds a new, independent tree.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using LanvoLixApp.Model;
using LanvoLixApp.UIComponents;

namespace LanvoLixApp.Views;

public partial class ListMaterialEntriesPage : LanvoLixBasePage
{
	/// <summary>
	/// A new NameScope is created on every call, so the same names ("Amount", "Date" and so on) can
	/// be registered once per item without clashing with other items.
	/// </summary>
	private object LoadDataTemplate()
	{
		var nameScope = new NameScope();
		var root = new ContentView();
		// Attaching the scope to the root makes name lookups from inside this item resolve against
		// the names registered below.
		NameScope.SetNameScope(root, nameScope);

		var outerLayout = new StackLayout();

		var cell = new LanvoLixViewCell();
		var itemLayout = new StackLayout { VerticalOptions = LayoutOptions.Start };

		var grid = RegisterTemplateName(nameScope, new Grid(), "GridMaterialEntryHeader");
		// Star widths are shared in proportion: with 300 units available, the unit name column
		// gets 105 and the amount column 195.
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35.0, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65.0, GridUnitType.Star) });

		var materialUnitName = RegisterTemplateName(nameScope, new Label(), "MaterialUnitName");
		materialUnitName.SetValue(Grid.ColumnProperty, 0);
		materialUnitName.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		materialUnitName.SetBinding(Label.TextProperty, new Binding(nameof(MaterialsEntry.MaterialUnitName)));
		materialUnitName.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
		materialUnitName.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		materialUnitName.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		grid.Children.Add(materialUnitName);

		var amount = RegisterTemplateName(nameScope, new Label(), "Amount");
		amount.SetValue(Grid.ColumnProperty, 1);
		amount.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		amount.SetBinding(Label.TextProperty, new Binding(nameof(MaterialsEntry.Amount)));
		amount.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
		// The amount is pushed to the right edge of its column, while the unit name in column 0
		// stays left.
		amount.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
		amount.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		grid.Children.Add(amount);

		itemLayout.Children.Add(grid);

		var activity = RegisterTemplateName(nameScope, new Label(), "Activity");
		activity.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		// Visibility is derived from the same ActivityName property through the "textToBool"
		// converter. The cast accepts null, so a missing resource key leaves this binding without
		// a converter.
		activity.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MaterialsEntry.ActivityName), converter: (IValueConverter)GetTemplateResource("textToBool")));
		activity.SetBinding(Label.TextProperty, new Binding(nameof(MaterialsEntry.ActivityName)));
		activity.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Default, typeof(Label)));
		activity.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		activity.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		itemLayout.Children.Add(activity);

		var description = RegisterTemplateName(nameScope, new Label(), "Description");
		description.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		// Same visibility pattern as the activity line, driven by Description.
		description.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MaterialsEntry.Description), converter: (IValueConverter)GetTemplateResource("textToBool")));
		description.SetBinding(Label.TextProperty, new Binding(nameof(MaterialsEntry.Description)));
		description.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
		description.SetValue(Label.FontAttributesProperty, FontAttributes.Italic);
		description.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		description.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		itemLayout.Children.Add(description);

		var gridFooter = RegisterTemplateName(nameScope, new Grid(), "GridMaterialEntryDetails");
		// Three star columns in the ratio 20:25:55; with 400 units this gives 80, 100 and 220.
		gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20.0, GridUnitType.Star) });
		gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25.0, GridUnitType.Star) });
		gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55.0, GridUnitType.Star) });

		var date = RegisterTemplateName(nameScope, new Label(), "Date");
		date.SetValue(Grid.ColumnProperty, 0);
		date.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		// Only year, month and day of Date are shown; any time part is dropped by the format.
		date.SetBinding(Label.TextProperty, new Binding(nameof(MaterialsEntry.Date), stringFormat: "{0:yyyy-MM-dd}"));
		date.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
		date.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		date.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		gridFooter.Children.Add(date);

		// This horizontal stack is not registered by name. It exists so the costs caption and the
		// value sit side by side in footer column 1.
		var costsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
		costsLayout.SetValue(Grid.ColumnProperty, 1);

		var costsLabel = RegisterTemplateName(nameScope, new Label(), "CostsLabel");
		costsLabel.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		// The caption and the value below share the same "displayCosts" visibility binding on
		// Costs, so they appear and disappear together.
		costsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MaterialsEntry.Costs), converter: (IValueConverter)GetTemplateResource("displayCosts")));
		// Path "." passes the whole bound entry to the "L10n" converter with "Costs" as its
		// parameter, so the caption text comes from the converter and not from an entry property.
		costsLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)GetTemplateResource("L10n"), converterParameter: "Costs"));
		costsLabel.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
		costsLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
		costsLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		costsLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		costsLayout.Children.Add(costsLabel);

		var costs = RegisterTemplateName(nameScope, new Label(), "Costs");
		costs.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		costs.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MaterialsEntry.Costs), converter: (IValueConverter)GetTemplateResource("displayCosts")));
		costs.SetBinding(Label.TextProperty, new Binding(nameof(MaterialsEntry.Costs)));
		costs.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
		costs.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
		costs.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
		costs.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		costsLayout.Children.Add(costs);

		gridFooter.Children.Add(costsLayout);

		var userName = RegisterTemplateName(nameScope, new Label(), "UserName");
		userName.SetValue(Grid.ColumnProperty, 2);
		userName.SetValue(VisualElement.BackgroundColorProperty, Colors.Transparent);
		userName.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MaterialsEntry.UserName), converter: (IValueConverter)GetTemplateResource("displayUserName")));
		// The format prefixes the user name with a single space, for example " Alex".
		userName.SetBinding(Label.TextProperty, new Binding(nameof(MaterialsEntry.UserName), stringFormat: " {0}"));
		userName.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Micro, typeof(Label)));
		userName.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
		userName.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
		gridFooter.Children.Add(userName);

		itemLayout.Children.Add(gridFooter);

		// The item layout is set as the cell's content through the bindable content property
		// rather than added as a child.
		cell.SetValue(ContentView.ContentProperty, itemLayout);
		outerLayout.Children.Add(cell);

		var separator = new BoxView();
		separator.SetValue(VisualElement.HeightRequestProperty, 1.0);
		// The color is taken from resources at build time; if the key is absent, null is applied.
		separator.SetValue(VisualElement.BackgroundColorProperty, GetTemplateResource("SeparatorColor"));
		separator.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Fill);
		outerLayout.Children.Add(separator);

		root.SetValue(ContentView.ContentProperty, outerLayout);
		return root;
	}

	/// <summary>
	/// Page-level resources win over application-level ones with the same key. If neither
	/// dictionary holds the key, or neither exists, null is returned and callers cast or apply that
	/// null as is.
	/// </summary>
	private object GetTemplateResource(string key)
	{
		if (Resources != null && Resources.TryGetValue(key, out var value))
			return value;
		if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			return value;
		return null;
	}

	/// <summary>
	/// Registers the element under the given name and returns it with its own type, so callers can
	/// keep configuring it without a cast. Each name is used only once per LoadDataTemplate call,
	/// so no name is registered twice in one scope.
	/// </summary>
	private static T RegisterTemplateName<T>(INameScope nameScope, T element, string name) where T : Element
	{
		nameScope.RegisterName(name, element);
		// StyleId takes the registered name only when no StyleId has been set, and an existing
		// value is kept.
		element.StyleId ??= name;
		return element;
	}
}
