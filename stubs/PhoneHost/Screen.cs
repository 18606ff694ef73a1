// Stands in for the phone's screen: the top surface as text, as a user would read it, with a
// number on everything that can be touched (the commands refer to those numbers).
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Microcharts.Forms;
using ProgressRingControl.Forms.Plugin;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace PhoneHost
{
    /// <summary>Something numbered on a printed screen: a view, a list item or a table cell.</summary>
    public sealed class Target
    {
        public string Kind { get; init; }

        /// <summary>The view touched; for an item its content (cell or template view).</summary>
        public Element Element { get; init; }

        /// <summary>The ListView, CollectionView or TableView of an item or cell.</summary>
        public Element Owner { get; init; }

        public object Item { get; init; }

        public int Group { get; init; }

        public int Index { get; init; }
    }

    /// <summary>A printed screen: its text, its numbered targets and every element it shows.</summary>
    public sealed class ScreenView
    {
        public string Text { get; init; }

        public Page Surface { get; init; }

        public IReadOnlyList<Target> Targets { get; init; }

        public IReadOnlyList<Element> Elements { get; init; }
    }

    sealed class ScreenWriter
    {
        // Item views of CollectionViews, kept while their items stay, as a renderer keeps them.
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new();

        readonly StringBuilder text = new StringBuilder();
        readonly List<Target> targets = new List<Target>();
        readonly List<Element> elements = new List<Element>();
        int depth;

        /// <summary>Renders the top surface; runs on the main thread.</summary>
        public static ScreenView Render(Phone phone, IEnumerable<string> notes)
        {
            var w = new ScreenWriter();
            foreach (var note in notes)
                w.Line(note);
            var chain = phone.Chain(true);
            var top = chain.LastOrDefault();
            if (phone.Dialog != null)
                w.WriteDialog(phone.Dialog, top);
            else if (top != null)
                w.WritePage(chain, top, phone.Background);
            else
                w.Line("=== (no page) ===");
            return new ScreenView { Text = w.text.ToString(), Surface = top, Targets = w.targets, Elements = w.elements };
        }

        /// <summary>The options of an action sheet or alert, in the printed order, with their results.</summary>
        public static List<(string Text, object Result)> Options(object dialog)
        {
            var options = new List<(string, object)>();
            if (dialog is ActionSheetArguments sheet)
            {
                foreach (var button in sheet.Buttons ?? Enumerable.Empty<string>())
                    options.Add((button, button));
                if (sheet.Destruction != null)
                    options.Add((sheet.Destruction, sheet.Destruction));
                if (sheet.Cancel != null)
                    options.Add((sheet.Cancel, sheet.Cancel));
            }
            else if (dialog is AlertArguments alert)
            {
                if (alert.Accept != null)
                    options.Add((alert.Accept, true));
                if (alert.Cancel != null)
                    options.Add((alert.Cancel, false));
            }
            return options;
        }

        void WriteDialog(object dialog, Page under)
        {
            var sheet = dialog as ActionSheetArguments;
            var alert = dialog as AlertArguments;
            Line("=== " + (sheet != null ? "action sheet" : "alert") + Quoted(sheet?.Title ?? alert?.Title)
                + " (over " + under?.GetType().Name + ") ===");
            if (alert?.Message != null)
                Line(alert.Message);
            int n = 0;
            foreach (var (option, _) in Options(dialog))
                Line("(" + ++n + ") " + option);
            Line("(choose N or choose TEXT; back cancels)");
        }

        void WritePage(List<Page> chain, Page top, bool background)
        {
            string kind = chain[0] is Rg.Plugins.Popup.Pages.PopupPage ? "popup "
                : chain[0] != Application.Current?.MainPage ? "modal " : "";
            Line("=== " + kind + string.Join(" > ", chain.Select(p => p.GetType().Name)) + Quoted(top.Title) + " ==="
                + (background ? " (app in background)" : ""));
            var tabs = chain.OfType<TabbedPage>().LastOrDefault();
            if (tabs != null)
                Line("tabs: " + string.Join(" | ", tabs.Children.Select((p, i) =>
                    (i + 1) + " " + p.Title + (p == tabs.CurrentPage ? "*" : ""))) + (tabs.IsEnabled ? "" : " (disabled)"));
            if (top.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(top))
            {
                var titleView = NavigationPage.GetTitleView(top);
                if (titleView != null)
                {
                    Walk(titleView);
                    Line("---");
                }
            }
            // Only a ContentPage's content is walked. The page's toolbar items are not printed,
            // although Android shows them in the app bar.
            if (top is ContentPage content)
                Walk(content.Content);
        }

        void Walk(Element e)
        {
            if (e == null || e is VisualElement { IsVisible: false })
                return;
            elements.Add(e);
            var view = e as View;
            bool tappable = view != null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            switch (e)
            {
                case Label label:
                    if (tappable)
                        Numbered(label, "tap label", Quoted(LabelText(label)));
                    else
                        Line(LabelText(label));
                    break;
                case Button button:
                    Numbered(button, "button", Quoted(ButtonText(button)) + Colour(button.BackgroundColor));
                    break;
                // An image that is not tappable and has no StyleId is left out of the printout,
                // although a real screen still shows it.
                case Image image when !tappable && !string.IsNullOrEmpty(image.StyleId):
                    Line("image" + Name(image) + " " + (image.Source?.ToString() ?? "(none)"));
                    break;
                case ImageButton imageButton:
                    Numbered(imageButton, "imagebutton", " " + imageButton.Source);
                    break;
                case Entry entry:
                    Numbered(entry, "entry", " = " + Quote(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)
                        + Paren(entry.Placeholder) + (entry.IsPassword ? " (password)" : "") + (entry.IsReadOnly ? " (read-only)" : ""));
                    break;
                case Editor editor:
                    Numbered(editor, "editor", " = " + Quote(editor.Text) + Paren(editor.Placeholder));
                    break;
                case Picker picker:
                    Numbered(picker, "picker", Quoted(picker.Title) + " = "
                        + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex]) : "none")
                        + " [" + string.Join(" | ", picker.Items.Select((item, i) => i + ":" + item)) + "]");
                    break;
                case TimePicker time:
                    // The time is always printed as hh:mm. The picker's Format property, which the
                    // Forms TimePicker uses for its displayed text, is not read here.
                    Numbered(time, "time", " " + time.Time.ToString(@"hh\:mm"));
                    break;
                case Switch toggle:
                    Numbered(toggle, "switch", toggle.IsToggled ? " on" : " off");
                    break;
                case CheckBox check:
                    Numbered(check, "checkbox", check.IsChecked ? " [x]" : " [ ]");
                    break;
                case RadioButton radio:
                    Numbered(radio, "radio", Quoted(radio.Content?.ToString()) + (radio.IsChecked ? " (x)" : " ( )"));
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Line("(busy" + Name(busy) + ")");
                    break;
                case ProgressBar bar:
                    Line("progress" + Name(bar) + " " + bar.Progress.ToString("0.##"));
                    break;
                case ProgressRing ring:
                    Line("ring" + Name(ring) + " " + ring.Progress.ToString("0.##"));
                    break;
                case ChartView chart:
                    Line("chart" + Name(chart) + ": " + (chart.Chart == null ? "(none)" : string.Join(" ", chart.Chart.Entries.Select(x =>
                        (string.IsNullOrEmpty(x.Label) ? "" : x.Label + "=") + x.Value.ToString("0.##"))) + " (max " + chart.Chart.MaxValue.ToString("0.##") + ")"));
                    break;
                case WebView web:
                    Line("web" + Name(web) + " " + WebSource(web.Source));
                    break;
                case ZXingScannerView scanner:
                    Line("camera" + Name(scanner) + (scanner.IsScanning ? " scanning" : " paused") + " (scan TEXT)");
                    break;
                case ListView list:
                    WriteList(list);
                    break;
                case ItemsView items:
                    WriteItems(items);
                    break;
                case TableView table:
                    WriteTable(table);
                    break;
                case RefreshView refresh:
                    Numbered(refresh, "refresh view", refresh.IsRefreshing ? " (refreshing)" : " (pull to refresh)");
                    WriteChildren(refresh);
                    break;
                case Layout layout:
                    if (tappable)
                    {
                        Numbered(layout, "tap " + layout.GetType().Name, "");
                        depth++;
                        WriteChildren(layout);
                        depth--;
                    }
                    else
                    {
                        WriteChildren(layout);
                    }
                    break;
                // Views that no case above matches print nothing and get no number unless a tap
                // gesture is attached. DatePicker, Slider, Stepper and SearchBar are among them,
                // although a phone shows them and lets them be touched.
                default:
                    if (tappable)
                        Numbered(e, "tap " + e.GetType().Name, view is Image image ? " " + image.Source : "");
                    break;
            }
        }

        // Layout children in layout order: a grid's by row, then column; an absolute layout's
        // from the top, then the left of a 360 x 640 screen.
        void WriteChildren(Layout layout)
        {
            IEnumerable<Element> children = ((ILayoutController)layout).Children;
            if (layout is Grid)
                children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
            else if (layout is AbsoluteLayout)
                children = children.OrderBy(c => Place(c, false)).ThenBy(c => Place(c, true));
            foreach (var child in children.ToList())
                Walk(child);
        }

        // A child's top (or horizontal centre) in an absolute layout, as proportional bounds place it.
        static double Place(BindableObject child, bool horizontal)
        {
            var bounds = AbsoluteLayout.GetLayoutBounds(child);
            var flags = AbsoluteLayout.GetLayoutFlags(child);
            // Proportional bounds are resolved against a fixed 360 x 640 screen rather than the
            // layout's own size, which AbsoluteLayout uses on a phone.
            double screen = horizontal ? 360 : 640;
            double size = Math.Max(0, horizontal ? bounds.Width : bounds.Height);
            if (flags.HasFlag(horizontal ? AbsoluteLayoutFlags.WidthProportional : AbsoluteLayoutFlags.HeightProportional))
                size *= screen;
            double at = horizontal ? bounds.X : bounds.Y;
            if (flags.HasFlag(horizontal ? AbsoluteLayoutFlags.XProportional : AbsoluteLayoutFlags.YProportional))
                at *= screen - size;
            return horizontal ? at + size / 2 : at;
        }

        /// <summary>
        /// The list's Header and Footer are not printed, unlike a ListView on a phone, which shows
        /// them above and below its items.
        /// </summary>
        void WriteList(ListView list)
        {
            if (list.IsPullToRefreshEnabled)
                Numbered(list, "list", list.IsRefreshing ? " (refreshing)" : " (pull to refresh)");
            else
                Line("list" + Name(list) + ":");
            depth++;
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var heading = group.HeaderContent == null ? "" : string.Join(" | ", Collapse(() => WriteCell(group.HeaderContent)));
                    if (heading.Length > 0)
                        Line("-- " + heading + " --");
                    for (int i = 0; i < group.Count; i++)
                        WriteItem(new Target { Kind = "item", Element = group[i], Owner = list, Item = group[i].BindingContext, Group = g, Index = i });
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                    WriteItem(new Target { Kind = "item", Element = items[i], Owner = list, Item = items[i].BindingContext, Index = i });
            }
            if (items.Count == 0)
                Line("(no items)");
            depth--;
        }

        void WriteItems(ItemsView itemsView)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            // A view is made for every item at once, whereas the Android CollectionView renderer
            // makes views only for items scrolled into view. Grouping, EmptyView, headers and
            // footers are not read, so groups print as plain items and an empty list shows "(no
            // items)".
            var views = ItemViews.GetOrCreateValue(itemsView);
            Line("list" + Name(itemsView) + ":");
            foreach (var gone in views.Keys.Where(k => !items.Contains(k)).ToList())
            {
                if (views[gone] != null)
                    itemsView.RemoveLogicalChild(views[gone]);
                views.Remove(gone);
            }
            depth++;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item != null && !views.ContainsKey(item))
                {
                    var template = itemsView.ItemTemplate;
                    if (template is DataTemplateSelector selector)
                        template = selector.SelectTemplate(item, itemsView);
                    var content = template?.CreateContent() as View;
                    if (content != null)
                    {
                        content.BindingContext = item;
                        itemsView.AddLogicalChild(content);
                    }
                    views[item] = content;
                }
                View itemView = item == null ? null : views[item];
                WriteItem(new Target { Kind = "item", Element = itemView, Owner = itemsView, Item = item, Index = i },
                    itemView == null ? () => Line(item?.ToString()) : null);
            }
            if (items.Count == 0)
                Line("(no items)");
            depth--;
        }

        void WriteTable(TableView table)
        {
            var model = ((ITableViewController)table).Model;
            for (int s = 0; s < model.GetSectionCount(); s++)
            {
                var title = model.GetSectionTitle(s);
                if (!string.IsNullOrEmpty(title))
                    Line("-- " + title + " --");
                for (int r = 0; r < model.GetRowCount(s); r++)
                    WriteItem(new Target { Kind = "cell", Element = model.GetCell(s, r), Owner = table, Group = s, Index = r });
            }
        }

        // An item on one line when nothing in it is numbered, else its content indented below it.
        void WriteItem(Target target, Action content = null)
        {
            targets.Add(target);
            int n = targets.Count;
            if (content == null)
                content = target.Element is Cell cell ? () => WriteCell(cell) : () => Walk(target.Element);
            int mark = text.Length, marked = targets.Count;
            depth++;
            content();
            depth--;
            if (targets.Count == marked)
            {
                var lines = text.ToString(mark, text.Length - mark).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);
                text.Length = mark;
                Line("[" + n + "] " + target.Kind + ": " + string.Join(" | ", lines));
            }
            else
            {
                text.Insert(mark, new string(' ', depth * 2) + "[" + n + "] " + target.Kind + ":\n");
            }
        }

        IEnumerable<string> Collapse(Action content)
        {
            int mark = text.Length;
            content();
            var lines = text.ToString(mark, text.Length - mark).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            text.Length = mark;
            return lines;
        }

        /// <summary>
        /// Only ViewCell and TextCell are printed; ImageCell is included because it derives from
        /// TextCell. A SwitchCell or EntryCell prints nothing here, although Forms shows its label
        /// and control.
        /// </summary>
        void WriteCell(Cell cell)
        {
            if (cell is ViewCell viewCell)
                Walk(viewCell.View);
            else if (cell is TextCell textCell)
                Line(textCell.Text + " " + textCell.Detail);
        }

        void Numbered(Element e, string kind, string rest)
        {
            targets.Add(new Target { Kind = kind, Element = e });
            Line("[" + targets.Count + "] " + kind + Name(e) + rest + (e is VisualElement { IsEnabled: false } ? " (disabled)" : ""));
        }

        void Line(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;
            foreach (var part in line.Split('\n'))
                if (!string.IsNullOrWhiteSpace(part))
                    text.Append(' ', depth * 2).Append(part.TrimEnd()).Append('\n');
        }

        static string Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? "" : " " + e.StyleId;

        static string LabelText(Label label)
        {
            var s = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text;
            return label.TextTransform == TextTransform.Uppercase ? s?.ToUpper()
                : label.TextTransform == TextTransform.Lowercase ? s?.ToLower() : s;
        }

        // Android buttons show their text in capitals unless TextTransform says otherwise.
        static string ButtonText(Button button) => button.TextTransform == TextTransform.None ? button.Text
            : button.TextTransform == TextTransform.Lowercase ? button.Text?.ToLower() : button.Text?.ToUpper();

        // A colour by its resource key in the app (e.g. SettingsPrimary), else its hex value.
        static string Colour(Color colour)
        {
            if (colour.IsDefault)
                return "";
            if (colour.A == 0)
                return " (transparent)";
            var key = Application.Current?.Resources.FirstOrDefault(r => r.Value is Color c && c == colour).Key;
            return " (" + (key ?? colour.ToHex()) + ")";
        }

        static string WebSource(WebViewSource source) => source switch
        {
            UrlWebViewSource url => url.Url,
            HtmlWebViewSource html => "html " + Quote(Shorten(Regex.Replace(Regex.Replace(html.Html ?? "",
                "<(head|style|script)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", " "))),
            _ => "(empty)",
        };

        static string Shorten(string s)
        {
            s = string.Join(" ", (s ?? "").Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            return s.Length > 80 ? s.Substring(0, 77) + "..." : s;
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        static string Quoted(string s) => string.IsNullOrEmpty(s) ? "" : " " + Quote(s);

        static string Paren(string s) => string.IsNullOrEmpty(s) ? "" : " (" + s + ")";
    }
}
