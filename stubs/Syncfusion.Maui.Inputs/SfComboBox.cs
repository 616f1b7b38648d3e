// Stand-in for Syncfusion.Maui.Inputs' SfComboBox: a drop-down list view whose SelectedItem, SelectedIndex and SelectedValue follow each other.
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.Inputs;

public class SfComboBox : SfDropdownEntry
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
        nameof(ItemsSource), typeof(IEnumerable), typeof(SfComboBox), null,
        propertyChanged: (b, o, n) => ((SfComboBox)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
        nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged());

    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
        nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedIndexChanged((int)n));

    public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(
        nameof(SelectedValue), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedValueChanged(n));

    public static readonly BindableProperty SelectedValuePathProperty = BindableProperty.Create(
        nameof(SelectedValuePath), typeof(string), typeof(SfComboBox), null,
        propertyChanged: (b, o, n) => ((SfComboBox)b).Sync());

    public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(
        nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null,
        propertyChanged: (b, o, n) => ((SfComboBox)b).Sync());

    /// <summary>
    /// ItemTemplate is only stored in this stub and nothing builds the drop-down rows from it,
    /// whereas Syncfusion's combo box uses it to lay out each item in the list.
    /// </summary>
    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
        nameof(ItemTemplate), typeof(DataTemplate), typeof(SfComboBox), null);

    public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(
        nameof(IsEditable), typeof(bool), typeof(SfComboBox), false);

    /// <summary>
    /// IsFilteringEnabled, like IsEditable and TextSearchMode, is only stored here and nothing
    /// narrows the list by the typed text. Syncfusion's combo box filters its drop-down by that
    /// text when editing and filtering are turned on.
    /// </summary>
    public static readonly BindableProperty IsFilteringEnabledProperty = BindableProperty.Create(
        nameof(IsFilteringEnabled), typeof(bool), typeof(SfComboBox), false);

    public static readonly BindableProperty TextSearchModeProperty = BindableProperty.Create(
        nameof(TextSearchMode), typeof(ComboBoxTextSearchMode), typeof(SfComboBox), ComboBoxTextSearchMode.StartsWith);

    public static readonly BindableProperty DropDownItemTextColorProperty = BindableProperty.Create(
        nameof(DropDownItemTextColor), typeof(Color), typeof(SfComboBox), Colors.Black);

    // Set while the control updates its own linked properties, so those updates do not start another.
    private bool syncing;

    /// <summary>Raised on every change of the selection (SelectedItem, SelectedIndex or SelectedValue).</summary>
    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// An item that is not in ItemsSource stays selected with SelectedIndex -1 (it may be an equal
    /// copy from an earlier list); a new ItemsSource without it clears the selection.
    /// </summary>
    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    /// <summary>The SelectedValuePath member of SelectedItem (the item itself without a path).</summary>
    public object SelectedValue
    {
        get => GetValue(SelectedValueProperty);
        set => SetValue(SelectedValueProperty, value);
    }

    public string SelectedValuePath
    {
        get => (string)GetValue(SelectedValuePathProperty);
        set => SetValue(SelectedValuePathProperty, value);
    }

    public string DisplayMemberPath
    {
        get => (string)GetValue(DisplayMemberPathProperty);
        set => SetValue(DisplayMemberPathProperty, value);
    }

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public bool IsEditable
    {
        get => (bool)GetValue(IsEditableProperty);
        set => SetValue(IsEditableProperty, value);
    }

    public bool IsFilteringEnabled
    {
        get => (bool)GetValue(IsFilteringEnabledProperty);
        set => SetValue(IsFilteringEnabledProperty, value);
    }

    public ComboBoxTextSearchMode TextSearchMode
    {
        get => (ComboBoxTextSearchMode)GetValue(TextSearchModeProperty);
        set => SetValue(TextSearchModeProperty, value);
    }

    public Color DropDownItemTextColor
    {
        get => (Color)GetValue(DropDownItemTextColorProperty);
        set => SetValue(DropDownItemTextColorProperty, value);
    }

    /// <summary>The text the list shows for an item: its DisplayMemberPath member, else the item itself.</summary>
    public string GetDisplayText(object item) => item == null ? "" : ReadPath(item, DisplayMemberPath)?.ToString() ?? "";

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // Clearing the text of the box drops the selection.
        if (propertyName == nameof(Text) && !syncing && string.IsNullOrEmpty(Text) && SelectedItem != null)
            SelectedItem = null;
    }

    private List<object> Items() => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

    private static object ReadPath(object item, string path)
    {
        if (string.IsNullOrEmpty(path))
            return item;
        foreach (var name in path.Split('.'))
        {
            if (item == null)
                return null;
            item = item.GetType().GetProperty(name)?.GetValue(item);
        }
        return item;
    }

    private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
    {
        if (oldItems is INotifyCollectionChanged oldCollection)
            oldCollection.CollectionChanged -= OnItemsChanged;
        if (newItems is INotifyCollectionChanged newCollection)
            newCollection.CollectionChanged += OnItemsChanged;
        OnItemsChanged(this, EventArgs.Empty);
    }

    private void OnItemsChanged(object sender, EventArgs e)
    {
        if (SelectedItem != null && !Items().Contains(SelectedItem))
            SelectedItem = null;
        else
            Sync();
    }

    private void OnSelectedItemChanged()
    {
        if (syncing)
            return;
        Sync();
        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
    }

    private void OnSelectedIndexChanged(int index)
    {
        if (syncing)
            return;
        var items = Items();
        var item = index >= 0 && index < items.Count ? items[index] : null;
        if (Equals(item, SelectedItem))
            Sync();
        else
            SelectedItem = item;
    }

    private void OnSelectedValueChanged(object value)
    {
        if (syncing)
            return;
        var item = value == null ? null : Items().FirstOrDefault(i => Equals(ReadPath(i, SelectedValuePath), value));
        if (Equals(item, SelectedItem))
            Sync();
        else
            SelectedItem = item;
    }

    // Sets SelectedIndex, SelectedValue and Text from SelectedItem.
    private void Sync()
    {
        syncing = true;
        try
        {
            var item = SelectedItem;
            SelectedIndex = item == null ? -1 : Items().IndexOf(item);
            SelectedValue = item == null ? null : ReadPath(item, SelectedValuePath);
            Text = GetDisplayText(item);
        }
        finally
        {
            syncing = false;
        }
    }
}

/// <summary>
/// Carries no data in this stub, whereas Syncfusion's selection arguments report the added and
/// removed items.
/// </summary>
public class SelectionChangedEventArgs : EventArgs
{
}

public enum ComboBoxTextSearchMode
{
    StartsWith,
    Contains,
}
