// The phone's screen, on the console: finds the page that a phone would show (the top modal page,
// else the flyout menu when presented, else the selected tab and the top page of its navigation)
// and lists its visible elements as numbered text lines: labels, entries, editors and search bars
// (placeholder and text; passwords as ****), buttons, switches, checkboxes, images (present or
// not), tappable elements, list rows (the ListView's real cells, bound to their items), table
// cells and toolbar items. Groups (list rows, tappable layouts, checkboxes) show the texts inside
// them on one line; the controls inside a group get numbers of their own below it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace dalvetra.Host
{
    /// <summary>
    /// The kind decides what a numbered item can do (see CanTap and CanType) and is set from the
    /// element or cell that the item was made for.
    /// </summary>
    internal enum ItemKind { Text, Entry, Editor, Search, Button, Switch, Checkbox, Image, Tappable, List, Row, Cell, Toolbar }

    /// <summary>
    /// One numbered line of the screen, with the object it stands for and the texts gathered from
    /// it.
    /// </summary>
    internal sealed class ScreenItem
    {
        /// <summary>
        /// One-based and in the order the items were added, which is a depth-first walk of the
        /// page, so a group's number comes before the numbers of the controls inside it.
        /// </summary>
        public int Number;
        public ItemKind Kind;
        public string Line;
        public int Depth;
        /// <summary>
        /// The texts gathered for the item: its shown text, placeholder, caption or row line, and
        /// each text inside it. A password entry's text is left out.
        /// </summary>
        public readonly List<string> Keys = new List<string>();
        public object Target;            // the Element, Cell or ToolbarItem
        public ListView List;            // for rows and lists
        /// <summary>
        /// Example: a grouped list with two groups of two rows has headers at 0 and 3 and rows at
        /// 1, 2, 4 and 5.
        /// </summary>
        public int RowIndex;             // the row's global index in its ListView (group headers count)

        /// <summary>
        /// Besides the kinds that are tapped by nature, an item whose target has a tap recognizer,
        /// as ConsoleHost finds it, also counts as tappable.
        /// </summary>
        public bool CanTap => Kind == ItemKind.Button || Kind == ItemKind.Switch || Kind == ItemKind.Checkbox
            || Kind == ItemKind.Tappable || Kind == ItemKind.Row || Kind == ItemKind.Cell || Kind == ItemKind.Toolbar
            || ConsoleHost.FindTapRecognizer(Target as Element) != null;

        /// <summary>
        /// A TableView's entry cells are listed with the Entry kind too, so they count as typable
        /// although their target is a Cell and not an Element.
        /// </summary>
        public bool CanType => Kind == ItemKind.Entry || Kind == ItemKind.Editor || Kind == ItemKind.Search;
    }

    /// <summary>
    /// A list row as drawn: the cell used for it and the item that cell was bound to.
    /// </summary>
    internal sealed class ShownRow
    {
        public ListView List;
        public object Item;
        public Cell Cell;
    }

    /// <summary>
    /// The result of one Read: the page chain, the containers found in it, the numbered items and
    /// rows, and the formatted text.
    /// </summary>
    internal sealed class Screen
    {
        public List<Page> Chain = new List<Page>();
        public Page Page;
        /// <summary>
        /// The innermost TabbedPage of the chain. Format shows its tabs only when no modal page or
        /// presented menu covers it.
        /// </summary>
        public TabbedPage Tabs;
        /// <summary>
        /// The outermost FlyoutPage of the chain, and none when a modal page is shown.
        /// </summary>
        public FlyoutPage Flyout;
        public bool IsModal;
        public readonly List<ScreenItem> Items = new List<ScreenItem>();
        public readonly List<ShownRow> Rows = new List<ShownRow>();
        public string Text;
    }

    internal sealed class ScreenReader
    {
        // The cells made for each list's rows, kept so that a row keeps its cell between draws
        // (with RecycleElement, ListView.TemplatedItems makes a new cell at every access).
        private Dictionary<ListView, Dictionary<(int, int), Cell>> cells = new Dictionary<ListView, Dictionary<(int, int), Cell>>();
        /// <summary>
        /// Filled during a Read with each cell used for a shown row. At the end of the Read it
        /// replaces cells, so the cells of rows that are no longer shown are dropped.
        /// </summary>
        private Dictionary<ListView, Dictionary<(int, int), Cell>> usedCells;
        private Screen screen;

        /// <summary>The pages from the root to the shown page (containers included).</summary>
        public static List<Page> ShownChain(Application app, out bool isModal)
        {
            var chain = new List<Page>();
            var main = app?.MainPage;
            // Only the main page's ModalStack is looked at; its last entry is the page on top.
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            isModal = modal != null;
            // The walk follows, at each step, the child that the container currently shows.
            for (var page = modal ?? main; page != null;)
            {
                chain.Add(page);
                if (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is FlyoutPage flyout)
                {
                    // A presented flyout shows its menu page; otherwise its detail page is shown.
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else if (page is MultiPage<Page> multi)
                {
                    // The pattern matches pages derived from MultiPage<Page>, such as TabbedPage,
                    // and follows the selected child. FlyoutPage is tested first.
                    page = multi.CurrentPage;
                }
                else
                {
                    // A page that holds no other page ends the chain.
                    page = null;
                }
            }
            return chain;
        }

        public Screen Read(Application app)
        {
            screen = new Screen();
            // The used cells start empty on each Read. The previous Read's cells are still in
            // cells, so CellFor can reuse them during this walk.
            usedCells = new Dictionary<ListView, Dictionary<(int, int), Cell>>();
            screen.Chain = ShownChain(app, out screen.IsModal);
            screen.Page = screen.Chain.LastOrDefault();
            screen.Tabs = screen.Chain.OfType<TabbedPage>().LastOrDefault();
            screen.Flyout = screen.IsModal ? null : screen.Chain.OfType<FlyoutPage>().FirstOrDefault();

            // Only a ContentPage's content is walked. Any other page type shown last lists only
            // toolbar items.
            if (screen.Page is ContentPage content && content.Content != null)
            {
                Walk(content.Content, 0, null);
            }
            // Toolbar items are gathered from every page in the chain, root first, after the page
            // content, so they take the highest numbers.
            foreach (var page in screen.Chain)
            {
                foreach (var tool in page.ToolbarItems)
                {
                    var item = Add(ItemKind.Toolbar, "toolbar: " + Show(tool.Text) + Disabled(tool.IsEnabled), 0, tool);
                    item.Keys.Add(Show(tool.Text));
                }
            }
            // Swapped only after the walk, because CellFor reads the old cells while it fills
            // usedCells.
            cells = usedCells;
            screen.Text = Format();
            return screen;
        }

        private string Format()
        {
            var text = new StringBuilder();
            var page = screen.Page;
            var title = page?.Title;
            // The title comes from the shown page, else from the nearest page above it that has
            // one. Example: a NavigationPage titled "Shop" that holds an untitled ContentPage
            // gives "== Shop ==".
            for (var i = screen.Chain.Count - 1; string.IsNullOrEmpty(title) && i >= 0; i--)
            {
                title = screen.Chain[i].Title;
            }
            // Modal takes precedence over menu, so a presented flyout is marked only when no modal
            // page is shown.
            var where = screen.IsModal ? " (modal)" : screen.Flyout != null && screen.Flyout.IsPresented ? " (menu)" : "";
            text.Append("== ").Append(Show(title ?? page?.GetType().Name ?? "(no page)")).Append(" ==").Append(where).Append('\n');
            // The tab line is left out under a modal page or an open menu. The selected tab is in
            // brackets, as "tabs: [Home] | Settings".
            if (screen.Tabs != null && where == "")
            {
                text.Append("tabs: ").Append(string.Join(" | ", screen.Tabs.Children.Select(t =>
                    t == screen.Tabs.CurrentPage ? "[" + Show(t.Title) + "]" : Show(t.Title)))).Append('\n');
            }
            foreach (var item in screen.Items)
            {
                // Numbers are right-aligned in three places, so up to 999 items line up, followed
                // by two spaces of indent per depth.
                text.Append(item.Number.ToString().PadLeft(3)).Append(". ").Append(new string(' ', 2 * item.Depth)).Append(item.Line).Append('\n');
            }
            if (screen.Items.Count == 0)
            {
                text.Append("  (nothing on this page)\n");
            }
            return text.ToString();
        }

        private ScreenItem Add(ItemKind kind, string line, int depth, object target)
        {
            // Each number follows the count of items so far, so numbers run 1, 2, 3 with no gaps.
            var item = new ScreenItem { Number = screen.Items.Count + 1, Kind = kind, Line = line, Depth = depth, Target = target };
            screen.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Lists element and what is in it. Within a group (texts not null), plain texts go to the
        /// group's line, and controls get items of their own.
        /// </summary>
        private void Walk(Element element, int depth, List<string> texts)
        {
            // An invisible element is skipped with everything it holds, so nothing inside a hidden
            // layout gets a number.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            // Worked out before the switch; of the cases in the switch, only labels and images use
            // it.
            var tappable = ConsoleHost.HasTapRecognizer(element);
            switch (element)
            {
                case ListView list:
                    AddList(list, depth);
                    return;
                case TableView table:
                    AddTable(table, depth);
                    return;
                case Label label:
                {
                    var text = Show(label.FormattedText != null ? label.FormattedText.ToString() : label.Text);
                    // Inside a group the text always goes to the group's line, even when empty;
                    // empty texts are filtered where the group joins them.
                    texts?.Add(text);
                    // A plain label inside a group gets no number of its own. Outside a group, an
                    // empty label is not listed.
                    if (tappable || (texts == null && text.Length > 0))
                    {
                        var item = Add(tappable ? ItemKind.Tappable : ItemKind.Text, "label: " + text + (tappable ? " (tappable)" : ""), depth, label);
                        item.Keys.Add(text);
                    }
                    return;
                }
                case Entry entry:
                    // Text inputs always get items of their own, inside groups too, so that they
                    // can be typed into.
                    AddTextInput(ItemKind.Entry, "entry", entry.Placeholder, entry.Text, entry.IsPassword, entry.IsEnabled, entry.IsReadOnly, depth, entry, texts);
                    return;
                case Editor editor:
                    AddTextInput(ItemKind.Editor, "editor", editor.Placeholder, editor.Text, false, editor.IsEnabled, editor.IsReadOnly, depth, editor, texts);
                    return;
                case SearchBar search:
                    AddTextInput(ItemKind.Search, "search", search.Placeholder, search.Text, false, search.IsEnabled, search.IsReadOnly, depth, search, texts);
                    return;
                case Button button:
                {
                    var text = Show(button.Text);
                    texts?.Add(text);
                    // A button inside a group gives its text to the group's line and still gets
                    // its own number.
                    Add(ItemKind.Button, "button: " + text + Disabled(button.IsEnabled), depth, button).Keys.Add(text);
                    return;
                }
                case ImageButton imageButton:
                    // An image button has no text, so it adds nothing to a group's line and has no
                    // keys.
                    Add(ItemKind.Button, "image button" + (imageButton.Source == null ? " (no image)" : "") + Disabled(imageButton.IsEnabled), depth, imageButton);
                    return;
                // Switches and checkboxes add no text to an enclosing group.
                case Switch toggle:
                    Add(ItemKind.Switch, "switch [" + (toggle.IsToggled ? "on" : "off") + "]" + Disabled(toggle.IsEnabled), depth, toggle);
                    return;
                case CheckBox check:
                    Add(ItemKind.Checkbox, "checkbox [" + (check.IsChecked ? "x" : " ") + "]" + Disabled(check.IsEnabled), depth, check);
                    return;
                case Image image:
                {
                    var shown = image.Source == null ? "[no image]" : "[image]";
                    texts?.Add(shown);
                    // Inside a group, a plain image only marks the group's line. It is listed on
                    // its own outside groups, or when it is tappable.
                    if (texts == null || tappable)
                    {
                        Add(tappable ? ItemKind.Tappable : ItemKind.Image, "image " + (image.Source == null ? "(none)" : "(present)") + (tappable ? " (tappable)" : ""), depth, image);
                    }
                    return;
                }
            }

            // Elements the switch did not handle: a custom checkbox or a tappable element becomes
            // a group, and any other element is a plain container.
            var isChecked = CheckedState(element);
            if (isChecked.HasValue || tappable)
            {
                // A group of its own: a custom checkbox (its caption is its Content) or a tappable layout.
                var inner = new List<string>();
                var line = isChecked.HasValue ? "checkbox [" + (isChecked.Value ? "x" : " ") + "]" : "tappable:";
                // Added before the children are walked, so the group takes the lower number. Its
                // line is completed below, once their texts are known.
                var item = Add(isChecked.HasValue ? ItemKind.Checkbox : ItemKind.Tappable, line, depth, element);
                // A ContentView checkbox is captioned by its Content alone. Other groups walk all
                // their children.
                var children = isChecked.HasValue && element is ContentView captioned
                    ? (captioned.Content != null ? new Element[] { captioned.Content } : new Element[0])
                    : Children(element);
                foreach (var child in children)
                {
                    Walk(child, depth + 1, inner);
                }
                var caption = string.Join(" | ", inner.Where(t => t.Length > 0));
                // Example: a tappable StackLayout holding the labels "Tea" and "3 left" becomes
                // "tappable: Tea | 3 left".
                item.Line = line + (caption.Length > 0 ? " " + caption : "") + (element is VisualElement v && !v.IsEnabled ? " (disabled)" : "");
                // Keys hold the whole caption and each of its parts, so either the full line or
                // one of its texts names the group.
                item.Keys.Add(caption);
                item.Keys.AddRange(inner.Where(t => t.Length > 0));
                // The group's texts also go to an enclosing group, so an outer row or group shows
                // the inner caption as well.
                texts?.AddRange(inner);
                return;
            }

            // A plain container adds no line and no depth; its children are listed as if they were
            // in its parent.
            foreach (var child in Children(element))
            {
                Walk(child, depth, texts);
            }
        }

        private static IEnumerable<Element> Children(Element element)
        {
            // A ContentPage's child is its Content; every other element uses LogicalChildren.
            if (element is ContentPage page)
            {
                return page.Content != null ? new Element[] { page.Content } : new Element[0];
            }
            // Layouts (StackLayout, Grid, ScrollView, Frame, ContentView and its ControlTemplate's
            // tree with its ContentPresenter's content) keep their children here.
            return element.LogicalChildren.ToList();
        }

        private void AddTextInput(ItemKind kind, string name, string placeholder, string text, bool password, bool enabled, bool readOnly, int depth, Element target, List<string> texts)
        {
            // A non-empty password shows as **** whatever its length, and an empty one as nothing.
            var shownText = password ? (string.IsNullOrEmpty(text) ? "" : "****") : Show(text);
            // Example: a search bar with the placeholder "Search" that holds "tea" gives: search
            // "Search": tea.
            var line = name + " \"" + Show(placeholder) + "\"" + (password ? " (password)" : "") + ": " + shownText
                + Disabled(enabled) + (readOnly ? " (read-only)" : "");
            var item = Add(kind, line, depth, target);
            item.Keys.Add(Show(placeholder));
            // The password's text is kept out of the keys, so only the placeholder identifies a
            // password entry.
            if (!password)
            {
                item.Keys.Add(Show(text));
            }
            texts?.Add(shownText);
        }

        private void AddList(ListView list, int depth)
        {
            // Added first, with an empty line, so the list's number comes before its header and
            // rows. The line is set once the rows are counted.
            var listItem = Add(ItemKind.List, "", depth, list);
            listItem.List = list;
            if (list.Header is View listHeader)
            {
                // Header and footer views are walked outside any group, so their controls and
                // texts become items of their own, one level in.
                Walk(listHeader, depth + 1, null);
            }
            var templated = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            var rows = 0;
            var global = 0;
            if (list.IsGroupingEnabled)
            {
                // With grouping, each templated item is a group. Its header always gets a line,
                // even without a header cell, shown then as "group: " with nothing after it.
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = group.HeaderContent;
                    var texts = new List<string>();
                    if (header != null)
                    {
                        CellTexts(header, depth + 1, texts);
                    }
                    Add(ItemKind.Text, "group: " + string.Join(" | ", texts.Where(t => t.Length > 0)), depth + 1, header);
                    // A group header takes a global index of its own, so RowIndex counts it, while
                    // rows counts only rows.
                    global++;
                    for (var j = 0; j < group.Count; j++)
                    {
                        AddRow(list, CellFor(list, g, j, group), global++, depth + 1);
                        rows++;
                    }
                }
            }
            else
            {
                for (var j = 0; j < templated.Count; j++)
                {
                    AddRow(list, CellFor(list, 0, j, templated), global++, depth + 1);
                    rows++;
                }
            }
            if (list.Footer is View footer)
            {
                Walk(footer, depth + 1, null);
            }
            // Example: two rows while refreshing give "list: 2 rows (refreshing)", and one row
            // gives "list: 1 row".
            listItem.Line = "list: " + (rows == 1 ? "1 row" : rows + " rows") + (list.IsRefreshing ? " (refreshing)" : "")
                + (list.IsPullToRefreshEnabled ? " (pull to refresh)" : "");
        }

        private Cell CellFor(ListView list, int group, int index, ITemplatedItemsList<Cell> items)
        {
            // The data item at this index, compared with the old cell's binding to tell whether
            // the row still shows the same item.
            var item = items.ListProxy[index];
            // When the previous Read has no cells for this list, an empty dictionary is used and
            // not stored, so every cell is taken anew.
            if (!cells.TryGetValue(list, out var known))
            {
                known = new Dictionary<(int, int), Cell>();
            }
            if (!usedCells.TryGetValue(list, out var used))
            {
                usedCells[list] = used = new Dictionary<(int, int), Cell>();
            }
            // The old cell is kept only while it is bound to an equal item at the same group and
            // index; otherwise a cell is taken from the templated items.
            if (!known.TryGetValue((group, index), out var cell) || !Equals(cell.BindingContext, item))
            {
                cell = items[index];
            }
            // Recorded for this Read, so the cell can be reused next time; cells not recorded here
            // are dropped.
            used[(group, index)] = cell;
            return cell;
        }

        private void AddRow(ListView list, Cell cell, int globalIndex, int depth)
        {
            // Added before its cell's texts are walked, so the row's number comes before those of
            // the controls inside its cell.
            var row = Add(ItemKind.Row, "row:", depth, cell);
            row.List = list;
            row.RowIndex = globalIndex;
            var texts = new List<string>();
            CellTexts(cell, depth + 1, texts);
            var line = string.Join(" | ", texts.Where(t => t.Length > 0));
            // The line joins the cell's non-empty texts, as "row: Tea | 3 left", with "
            // (disabled)" when the cell is disabled.
            row.Line = "row: " + line + Disabled(cell.IsEnabled);
            row.Keys.Add(line);
            row.Keys.AddRange(texts.Where(t => t.Length > 0));
            // Rows are recorded in listing order; Item is the cell's binding at the time of this
            // Read.
            screen.Rows.Add(new ShownRow { List = list, Item = cell.BindingContext, Cell = cell });
        }

        private void CellTexts(Cell cell, int depth, List<string> texts)
        {
            switch (cell)
            {
                // A ViewCell with no view matches no case and adds no text.
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, depth, texts);
                    break;
                // ImageCell is tested before TextCell because an ImageCell is also a TextCell.
                case ImageCell imageCell:
                    texts.Add(imageCell.ImageSource == null ? "[no image]" : "[image]");
                    texts.Add(Show(imageCell.Text));
                    texts.Add(Show(imageCell.Detail));
                    break;
                case TextCell textCell:
                    texts.Add(Show(textCell.Text));
                    texts.Add(Show(textCell.Detail));
                    break;
                case SwitchCell switchCell:
                    texts.Add(Show(switchCell.Text) + " [" + (switchCell.On ? "on" : "off") + "]");
                    break;
                case EntryCell entryCell:
                    texts.Add(Show(entryCell.Label) + " " + Show(entryCell.Text));
                    break;
            }
        }

        private void AddTable(TableView table, int depth)
        {
            foreach (var section in table.Root)
            {
                if (!string.IsNullOrEmpty(section.Title))
                {
                    Add(ItemKind.Text, "section: " + Show(section.Title), depth, section).Keys.Add(Show(section.Title));
                }
                foreach (var cell in section)
                {
                    switch (cell)
                    {
                        // Switch cells and entry cells get the kinds that can be tapped and typed
                        // into, with the cell as their target.
                        case SwitchCell switchCell:
                        {
                            var item = Add(ItemKind.Switch, "switch: " + Show(switchCell.Text) + " [" + (switchCell.On ? "on" : "off") + "]" + Disabled(cell.IsEnabled), depth + 1, cell);
                            item.Keys.Add(Show(switchCell.Text));
                            break;
                        }
                        case EntryCell entryCell:
                        {
                            var line = "entry \"" + Show(entryCell.Label) + "\"" + (string.IsNullOrEmpty(entryCell.Placeholder) ? "" : " (" + Show(entryCell.Placeholder) + ")")
                                + ": " + Show(entryCell.Text) + Disabled(cell.IsEnabled);
                            var item = Add(ItemKind.Entry, line, depth + 1, cell);
                            item.Keys.Add(Show(entryCell.Label));
                            item.Keys.Add(Show(entryCell.Placeholder));
                            item.Keys.Add(Show(entryCell.Text));
                            break;
                        }
                        default:
                        {
                            var texts = new List<string>();
                            // Other cells are listed like list rows, and the controls inside a
                            // ViewCell get items two levels in.
                            CellTexts(cell, depth + 2, texts);
                            var line = string.Join(" | ", texts.Where(t => t.Length > 0));
                            var item = Add(ItemKind.Cell, "cell: " + line + Disabled(cell.IsEnabled), depth + 1, cell);
                            item.Keys.Add(line);
                            item.Keys.AddRange(texts.Where(t => t.Length > 0));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>The state of a checkbox that is not Xamarin.Forms' own (a bool IsChecked property).</summary>
        internal static bool? CheckedState(object element)
        {
            // Only a TemplatedView is looked at, and only a public property named IsChecked of
            // type bool counts. Xamarin.Forms' own CheckBox is handled earlier in Walk.
            var property = element is TemplatedView ? element.GetType().GetProperty("IsChecked") : null;
            return property != null && property.PropertyType == typeof(bool) ? (bool)property.GetValue(element) : (bool?)null;
        }

        private static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        /// <summary>Text as shown: one line, icon-font glyphs (private use characters) as [icon XXXX].</summary>
        internal static string Show(string text)
        {
            // Null and empty both give "", so callers can join the result or test its Length
            // without checking for null.
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            var shown = new StringBuilder();
            // The text is trimmed first, so leading and trailing line breaks leave no space.
            foreach (var c in text.Trim())
            {
                // Example: the character U+F101 becomes "[icon F101]", in four uppercase hex
                // digits.
                if (c >= '\uE000' && c <= '\uF8FF')
                {
                    shown.Append("[icon ").Append(((int)c).ToString("X4")).Append(']');
                }
                else if (c == '\n' || c == '\r' || c == '\t')
                {
                    // A run of line breaks and tabs becomes one space, and none is added after a
                    // space that is already there. Example: "two\r\nlines" gives "two lines".
                    if (shown.Length > 0 && shown[shown.Length - 1] != ' ')
                    {
                        shown.Append(' ');
                    }
                }
                else
                {
                    shown.Append(c);
                }
            }
            return shown.ToString();
        }
    }
}
