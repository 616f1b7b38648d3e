// Reads the shown page as a phone user sees it: one line per visible control, in screen order (see DESIGN.md).
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Picker;

namespace Host;

/// <summary>A control on screen: its kind, the names it can be found by, and what it shows.</summary>
sealed class Shown
{
    /// <summary>
    /// For a row, this is the list itself, and for a link it is the Span.
    /// </summary>
    public Element Element { get; init; }
    /// <summary>
    /// One of label, link, entry, button, image, switch, check, radio, picker, date, time, row or
    /// tappable, which are the strings that Commands filters on.
    /// </summary>
    public string Kind { get; init; }
    public string Name { get; init; }
    public string Text { get; init; }
    public bool Enabled { get; init; } = true;
    /// <summary>
    /// False for entries that can be found and tapped but are not printed: links, tappable
    /// containers, and the copies of controls inside rows.
    /// </summary>
    public bool Printed { get; init; } = true;
    /// <summary>
    /// Find skips null keys, so the arrays may hold placeholders or labels that are absent.
    /// </summary>
    public string[] Keys { get; init; } = Array.Empty<string>();
    /// <summary>
    /// The bound object of a row, which is also copied onto the controls inside it. In Pick, it
    /// holds a picker index or a combo box item.
    /// </summary>
    public object Item { get; init; }
    public SelectableItemsView List { get; init; }
    public TapGestureRecognizer Tap { get; init; }

    public string Line => (Kind is "label" or "button" or "image" ? Kind : Kind + (string.IsNullOrEmpty(Name) ? "" : " " + Name))
        + ": " + Text + (Enabled ? "" : " [disabled]");
}

static class Screen
{
    /// <summary>
    /// The row views made for each list are cached, keyed by item, so repeated reads reuse the same
    /// views. The weak table lets a list that is gone be collected together with its cache.
    /// </summary>
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rows = new();

    /// <summary>
    /// The walk is depth first and starts at a content page's content, or else at the page's visual
    /// children.
    /// </summary>
    public static List<Shown> Read(Page page)
    {
        var list = new List<Shown>();
        if (page is ContentPage { Content: { } content })
            Walk(content, list);
        else if (page != null)
            foreach (var child in ((IVisualTreeElement)page).GetVisualChildren().OfType<Element>())
                Walk(child, list);
        return list;
    }

    static void Walk(Element element, List<Shown> list)
    {
        // A hidden element is skipped along with everything inside it.
        if (element is VisualElement { IsVisible: false })
            return;
        var enabled = element is not VisualElement { IsEnabled: false };
        // The last printed line names the control that follows it, if that line is a label. A
        // label "Remember me" followed by a switch gives the switch the name and key "Remember
        // me".
        var label = list.LastOrDefault(s => s.Printed) is { Kind: "label" } last ? last.Text : null;
        var id = element.AutomationId;
        switch (element)
        {
            case Label l:
                // A label without text prints nothing, but its tappable spans are still listed.
                var text = LabelText(l);
                if (text.Length > 0)
                    list.Add(new Shown { Element = l, Kind = "label", Text = text, Tap = TapOf(l), Enabled = enabled });
                foreach (var span in l.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                    if (span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } spanTap)
                        list.Add(new Shown { Element = span, Kind = "link", Text = span.Text ?? "", Tap = spanTap, Printed = false });
                return;
            // Other input views match no case and fall through to the child walk below.
            case InputView input and (Entry or Editor or SearchBar):
                var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                // Newlines are shown as "\n" so the value stays on one line, and a password shows
                // stars of the same length, so "abc" prints as "***".
                var value = (input.Text ?? "").Replace("\n", "\\n");
                if (input is Entry { IsPassword: true })
                    value = new string('*', value.Length);
                list.Add(new Shown
                {
                    Element = input, Kind = "entry", Name = First(placeholder, id, label), Text = value, Enabled = enabled,
                    Keys = new[] { placeholder, id, label },
                });
                return;
            case Button b:
                list.Add(new Shown { Element = b, Kind = "button", Text = b.Text ?? "", Enabled = enabled, Keys = new[] { b.Text, id } });
                return;
            // An ImageButton is always listed, while a plain Image is listed only when it has a
            // tap gesture.
            case ImageButton ib:
                list.Add(new Shown { Element = ib, Kind = "image", Text = FileOf(ib.Source), Enabled = enabled, Keys = new[] { FileOf(ib.Source), id } });
                return;
            case Image img:
                if (TapOf(img) is { } imageTap)
                    list.Add(new Shown { Element = img, Kind = "image", Text = FileOf(img.Source), Enabled = enabled, Tap = imageTap, Keys = new[] { FileOf(img.Source), id } });
                return;
            case Switch s:
                list.Add(new Shown { Element = s, Kind = "switch", Name = First(label, id), Text = s.IsToggled ? "on" : "off", Enabled = enabled, Keys = new[] { label, id } });
                return;
            case CheckBox c:
                list.Add(new Shown { Element = c, Kind = "check", Name = First(label, id), Text = c.IsChecked ? "on" : "off", Enabled = enabled, Keys = new[] { label, id } });
                return;
            case RadioButton r:
                // Content that is a view is named by the joined texts of the controls inside it.
                var content = r.Content as string ?? (r.Content is Element e ? Texts(e) : r.Content?.ToString()) ?? "";
                list.Add(new Shown { Element = r, Kind = "radio", Name = content, Text = r.IsChecked ? "on" : "off", Enabled = enabled, Keys = new[] { content, id } });
                return;
            case Picker p:
                // An index out of range, including -1 for no selection, shows an empty text.
                var selected = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "";
                list.Add(new Shown { Element = p, Kind = "picker", Name = First(p.Title, id, label), Text = selected, Enabled = enabled, Keys = new[] { p.Title, id, label } });
                return;
            case SfComboBox combo:
                list.Add(new Shown
                {
                    Element = combo, Kind = "picker", Name = First(combo.Placeholder, id, label), Text = combo.GetDisplayText(combo.SelectedItem),
                    Enabled = enabled, Keys = new[] { combo.Placeholder, id, label },
                });
                return;
            case DatePicker d:
                // The yyyy-MM-dd format shown here is the one the date command parses.
                list.Add(new Shown { Element = d, Kind = "date", Name = First(label, id), Text = d.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "", Enabled = enabled, Keys = new[] { label, id } });
                return;
            case TimePicker t:
                list.Add(new Shown { Element = t, Kind = "time", Name = First(label, id), Text = Time(t.Time), Enabled = enabled, Keys = new[] { label, id } });
                return;
            case SfTimePicker st:
                list.Add(new Shown { Element = st, Kind = "time", Name = First(label, id), Text = Time(st.SelectedTime), Enabled = enabled, Keys = new[] { label, id } });
                return;
            // This case sits before the general ItemsView case, so a CarouselView lists nothing,
            // neither itself nor its items.
            case CarouselView:
                return;
            case ItemsView items:
                Rows(items, list);
                return;
        }

        // start marks where this element's own controls begin, so a tappable container joins only
        // those texts. For example, a grid holding "Invoice 12" and "Paid" becomes "Invoice 12 |
        // Paid".
        var start = list.Count;
        foreach (var child in Children(element))
            Walk(child, list);
        // A tappable container (a Grid or Frame with a tap gesture) is tapped through the texts inside it.
        if (element is View view && TapOf(view) is { } tap)
            list.Add(new Shown { Element = view, Kind = "tappable", Text = string.Join(" | ", list.Skip(start).Where(s => s.Printed).Select(s => s.Text)), Tap = tap, Printed = false, Enabled = enabled });
    }

    /// <summary>
    /// OrderBy is stable, so children in the same grid cell keep their added order.
    /// </summary>
    static IEnumerable<Element> Children(Element element)
    {
        var children = ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();
        // A grid shows its children by row, then column, whatever order they were added in.
        return element is Grid ? children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)).ToList() : children;
    }

    /// <summary>
    /// A list is read as its header, then its rows, or its empty view when there are no items, then
    /// its footer.
    /// </summary>
    static void Rows(ItemsView view, List<Shown> list)
    {
        var structured = view as StructuredItemsView;
        Part(structured?.Header, structured?.HeaderTemplate, view, list);
        var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        // Each group becomes a Group marker followed by its members. Two groups holding a, b and c
        // become [G1, a, b, G2, c].
        if (view is GroupableItemsView { IsGrouped: true } grouped)
            items = items.SelectMany(g => new[] { new Group(g) }.Concat((g as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())).ToList();
        if (items.Count == 0)
            Part(view.EmptyView, view.EmptyViewTemplate, view, list);
        // Rows for items no longer in the source are detached from the list and dropped from the
        // cache. Presence is judged by the items' equality.
        var cache = rows.GetOrCreateValue(view);
        foreach (var gone in cache.Keys.Where(k => !items.Contains(k)).ToList())
        {
            view.RemoveLogicalChild(cache[gone]);
            cache.Remove(gone);
        }
        // n counts only item rows and not group headers, so rows are named 1, 2, 3. "tap 2"
        // therefore matches row 2 exactly.
        var n = 0;
        foreach (var item in items)
        {
            if (item is Group group)
            {
                // The group header is made from the group object, which also becomes its binding
                // context.
                Part(group.Items, (view as GroupableItemsView)?.GroupHeaderTemplate, view, list);
                continue;
            }
            var inside = new List<Shown>();
            if (Row(view, item, cache) is { } row)
                Walk(row, inside);
            // Labels and buttons inside a row contribute their text, other controls their full
            // line. A row without a template shows the item's ToString().
            var text = inside.Count > 0 ? string.Join(" | ", inside.Where(s => s.Printed).Select(s => s.Kind is "label" or "button" ? s.Text : s.Line)) : item?.ToString() ?? "";
            list.Add(new Shown { Element = view, Kind = "row", Name = (++n).ToString(), Text = text, Item = item, List = view as SelectableItemsView, Keys = new[] { text } });
            // The controls inside the row are added unprinted and tagged with the row's item, so
            // they can be found and tapped without printing twice.
            list.AddRange(inside.Select(s => new Shown
            {
                Element = s.Element, Kind = s.Kind, Name = s.Name, Text = s.Text, Enabled = s.Enabled, Keys = s.Keys, Tap = s.Tap, Item = item, Printed = false,
            }));
        }
        Part(structured?.Footer, structured?.FooterTemplate, view, list);
    }

    /// <summary>
    /// Marks a group's position in the flattened item list.
    /// </summary>
    sealed record Group(object Items);

    /// <summary>The view of one list row, made from the list's template once, as the phone's list does.</summary>
    static View Row(ItemsView view, object item, Dictionary<object, View> cache)
    {
        // A cached view is reused, and so is its binding context.
        if (cache.TryGetValue(item, out var row))
            return row;
        // Without a template, or when the template makes something other than a View or ViewCell,
        // the row gets no view and falls back to the item's text.
        if (view.ItemTemplate?.SelectDataTemplate(item, view)?.CreateContent() is not { } made)
            return null;
        row = made as View ?? (made as ViewCell)?.View;
        if (row == null)
            return null;
        // The row is added as a logical child of the list, and detached again in Rows once its
        // item leaves the source.
        row.BindingContext = item;
        view.AddLogicalChild(row);
        return cache[item] = row;
    }

    /// <summary>
    /// A template wins over the part itself, a view part is walked directly, and a non-empty string
    /// becomes a label. Anything else adds nothing, and template-made views are created anew on
    /// each read.
    /// </summary>
    static void Part(object part, DataTemplate template, ItemsView view, List<Shown> list)
    {
        if (template?.SelectDataTemplate(part, view)?.CreateContent() is View made)
        {
            made.BindingContext = part;
            Walk(made, list);
        }
        else if (part is View partView)
            Walk(partView, list);
        else if (part is string text && text.Length > 0)
            list.Add(new Shown { Element = view, Kind = "label", Text = text });
    }

    /// <summary>
    /// Texts are joined whether printed or not, so the link texts of a label appear as well.
    /// </summary>
    static string Texts(Element element)
    {
        var inside = new List<Shown>();
        Walk(element, inside);
        return string.Join(" ", inside.Select(s => s.Text));
    }

    static TapGestureRecognizer TapOf(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

    /// <summary>
    /// The texts of formatted spans are joined without separators before flattening.
    /// </summary>
    public static string LabelText(Label label) => Flat(label.FormattedText is { } formatted ? string.Concat(formatted.Spans.Select(s => s.Text)) : label.Text);

    /// <summary>Text on one line: its lines joined by single spaces.</summary>
    public static string Flat(string text) => string.Join(" ", (text ?? "").Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));

    static string FileOf(ImageSource source) => source switch
    {
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        null => "",
        _ => source.ToString(),
    };

    /// <summary>
    /// Hours come from TotalHours, so 9:05 shows "09:05" and a span over a day shows more than 24
    /// hours. The time command accepts "9:05".
    /// </summary>
    static string Time(TimeSpan? time) => time is { } t ? $"{(int)t.TotalHours:00}:{t.Minutes:00}" : "";

    /// <summary>
    /// The first non-empty name wins, and none gives "".
    /// </summary>
    static string First(params string[] names) => names.FirstOrDefault(n => !string.IsNullOrEmpty(n)) ?? "";
}
