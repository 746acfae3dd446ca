// The phone (stand-in for Android's renderer): prints the visible page as numbered lines and maps
// the numbers back to the elements that `tap`, `type` and `pick` act on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Ixdavo.Phone
{
    /// <summary>
    /// Renders a page as text: VisiblePage descends from the top modal page, or else the main page,
    /// through navigation, master-detail and tabbed containers, and Render walks the page's views,
    /// printing each element it shows as a numbered line. Elements keeps those elements in the same
    /// order, so the number n on screen is Elements[n - 1]. List rows are stored as ListRow
    /// entries, with their buttons, switches, entries, tappable views and context actions numbered
    /// after them. Each Render clears the previous numbering.
    /// </summary>
    public class Screen
    {
        public readonly List<object> Elements = new List<object>();
        private readonly StringBuilder _text = new StringBuilder();

        /// <summary>The page a renderer would show: modal top, else navigation top, master while presented.</summary>
        public static Page VisiblePage(Application app)
        {
            var root = app?.MainPage;
            if (root == null) return null;
            var modal = root.Navigation.ModalStack.LastOrDefault();
            return Inner(modal ?? root);
        }

        /// <summary>The side menu on the screen now, if one is open.</summary>
        public static MasterDetailPage OpenMenu(Application app)
        {
            var root = app.MainPage;
            Page page = root.Navigation.ModalStack.LastOrDefault() ?? root;
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation: page = navigation.CurrentPage; continue;
                    case MasterDetailPage masterDetail when masterDetail.IsPresented: return masterDetail;
                    case MasterDetailPage masterDetail: page = masterDetail.Detail; continue;
                    default: return null;
                }
            }
        }

        private static Page Inner(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    return Inner(navigation.CurrentPage);
                case MasterDetailPage masterDetail:
                    return Inner(masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail);
                case TabbedPage tabbed:
                    return Inner(tabbed.CurrentPage ?? tabbed.Children.FirstOrDefault());
                default:
                    return page;
            }
        }

        public string Render(Page page)
        {
            Elements.Clear();
            _text.Clear();
            if (page == null) return "(no page)\n";
            _text.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
            if (page is ContentPage content) Walk(content.Content);
            foreach (var item in AllToolbarItems(page))
                Line(item, "[toolbar] " + (item.Text ?? item.IconImageSource?.ToString()));
            return _text.ToString();
        }

        private static IEnumerable<ToolbarItem> AllToolbarItems(Page page)
        {
            var items = new List<ToolbarItem>(page.ToolbarItems);
            for (Element parent = page.Parent; parent is Page p; parent = parent.Parent)
                items.AddRange(p.ToolbarItems);
            return items;
        }

        private void Line(object element, string text)
        {
            Elements.Add(element);
            _text.AppendLine($"{Elements.Count,3}. {text}");
        }

        private void Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case null:
                    return;
                case Label label:
                    var text = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) Line(label, text.Trim());
                    return;
                case Button button:
                    Line(button, "[" + (button.Text ?? button.ImageSource?.ToString() ?? "button") + "]" + (button.IsEnabled ? "" : " (disabled)"));
                    return;
                case Entry entry:
                    Line(entry, "<" + (entry.Placeholder ?? "entry") + ": " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text) + ">");
                    return;
                case Editor editor:
                    Line(editor, "<" + (editor.Placeholder ?? "editor") + ": " + editor.Text + ">");
                    return;
                case SearchBar search:
                    Line(search, "<" + (search.Placeholder ?? "search") + ": " + search.Text + ">");
                    return;
                case Picker picker:
                    Line(picker, "{" + (picker.Title ?? "picker") + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + "} " + string.Join(" | ", picker.Items.Select((s, i) => i + "=" + s)));
                    return;
                case TK.CustomMap.TKCustomMap map:
                    Line(map, "(map " + map.MapRegion?.Center + ", " + (map.Pins?.Count() ?? 0) + " pins)");
                    return;
                case Switch toggle:
                    Line(toggle, "(switch " + (toggle.IsToggled ? "on" : "off") + ")");
                    return;
                case Image image:
                    Line(image, "(image " + Describe(image.Source) + ")");
                    return;
                case WebView web:
                    Line(web, "(web " + Describe(web.Source) + ")");
                    return;
                case ListView list:
                    WalkList(list);
                    return;
                case Xamarin.Forms.Maps.Map map:
                    Line(map, "(map " + string.Join(", ", map.Pins.Select(p => p.Label + " " + p.Position.Latitude + "," + p.Position.Longitude)) + ")");
                    return;
                case ActivityIndicator _:
                case BoxView _:
                    return;
            }

            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !(element is Layout))
            {
                Line(view, "(" + view.GetType().Name + ")");
                return;
            }

            var children = element.LogicalChildren.ToList();
            if (element is ScrollView scroll && scroll.Content != null && !children.Contains(scroll.Content)) children.Add(scroll.Content);
            if (element is ContentView contentView && contentView.Content != null && !children.Contains(contentView.Content)) children.Add(contentView.Content);
            foreach (var child in children) Walk(child);
        }

        private void WalkList(ListView list)
        {
            if (list.ItemsSource == null) return;
            if (list.Header is Element header) Walk(header);
            var groups = list.IsGroupingEnabled ? list.ItemsSource.Cast<object>() : new object[] { list.ItemsSource };
            var groupIndex = 0;
            foreach (var group in groups)
            {
                var inGroup = 0;
                if (list.IsGroupingEnabled) _text.AppendLine("     -- " + RowText(list.GroupHeaderTemplate, group, group.ToString()));
                foreach (var item in (IEnumerable)group)
                {
                    var cell = CreateCell(list.ItemTemplate, item);
                    Elements.Add(new ListRow(list, groupIndex, inGroup, cell, item));
                    _text.AppendLine($"{Elements.Count,3}. > {CellText(cell, item)}");
                    if (cell is ViewCell viewCell) RowControls(viewCell.View);
                    foreach (var action in cell.ContextActions) Line(action, "    [" + action.Text + "]");
                    inGroup++;
                }
                groupIndex++;
            }
        }

        /// <summary>Buttons, switches and tappable views inside a row get numbers of their own.</summary>
        private void RowControls(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case Button button:
                    Line(button, "    [" + button.Text + "]");
                    return;
                case Switch toggle:
                    Line(toggle, "    (switch " + (toggle.IsToggled ? "on" : "off") + ")");
                    return;
                case Entry entry:
                    Line(entry, "    <" + (entry.Placeholder ?? "entry") + ": " + entry.Text + ">");
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var parts = new List<string>();
                    Collect(view, parts);
                    Line(view, "    (tap " + string.Join(" | ", parts) + ")");
                    return;
            }
            foreach (var child in element.LogicalChildren) RowControls(child);
        }

        private static Cell CreateCell(DataTemplate template, object item)
        {
            var selected = template is DataTemplateSelector selector ? selector.SelectTemplate(item, null) : template;
            var cell = selected?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
            cell.BindingContext = item;
            return cell;
        }

        private static string RowText(DataTemplate template, object item, string fallback)
        {
            if (template == null) return fallback;
            var cell = CreateCell(template, item);
            return CellText(cell, item);
        }

        private static string CellText(Cell cell, object item)
        {
            switch (cell)
            {
                case TextCell text:
                    return string.Join(" | ", new[] { text.Text, text.Detail }.Where(s => !string.IsNullOrWhiteSpace(s)));
                case ViewCell viewCell:
                    var parts = new List<string>();
                    Collect(viewCell.View, parts);
                    return parts.Count > 0 ? string.Join(" | ", parts) : item?.ToString();
                default:
                    return item?.ToString();
            }
        }

        private static void Collect(Element element, List<string> parts)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case Label label when !string.IsNullOrWhiteSpace(label.Text ?? label.FormattedText?.ToString()):
                    parts.Add((label.Text ?? label.FormattedText.ToString()).Trim());
                    return;
                case Button button:
                    parts.Add("[" + button.Text + "]");
                    return;
                case Image image:
                    parts.Add("(image " + Describe(image.Source) + ")");
                    return;
            }
            if (element == null) return;
            foreach (var child in element.LogicalChildren) Collect(child, parts);
        }

        public static string Describe(object source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case UrlWebViewSource url: return url.Url;
                case HtmlWebViewSource html: return "html " + (html.Html ?? "").Length + " chars" + (string.IsNullOrEmpty(html.BaseUrl) ? "" : " at " + html.BaseUrl);
                case null: return "none";
                default: return source.ToString();
            }
        }
    }

    /// <summary>A list row on the screen: tapping it does what a tapped native row does.</summary>
    public class ListRow
    {
        public ListRow(ListView list, int group, int index, Cell cell, object item)
        {
            List = list; Group = group; Index = index; Cell = cell; Item = item;
        }
        public ListView List { get; }
        public int Group { get; }
        public int Index { get; }
        public Cell Cell { get; }
        public object Item { get; }
    }
}
