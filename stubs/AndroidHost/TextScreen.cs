// Stand-in for the Android head (002): its screen and touch, as its renderers give them. Prints the page on top, its
// visible elements with indexes and the open alert; carries out tap/type/toggle/scan/navigate/alert on those elements
// as the renderers pass a touch to Xamarin.Forms. Everything here runs on the UI thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace AndroidHost
{
    /// <summary>
    /// Render rebuilds the numbered list of touch targets on each call, from the visible element
    /// tree of the shown page, its toolbar, any open Prism dialog and the newest alert, and Execute
    /// looks a command's index up in that list, so an index holds only until the next Render. List
    /// cells and collection items print as one summary line each, with their inner targets still
    /// numbered. Unlike the Android renderers, nothing is laid out or drawn: only IsVisible and
    /// IsEnabled are read, so an element scrolled off the screen or covered by another still prints
    /// and still takes touches.
    /// </summary>
    public sealed class TextScreen
    {
        private readonly FormsPlatform _platform;
        private readonly List<Target> _targets = new List<Target>();
        private readonly StringBuilder _text = new StringBuilder();
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _realizedItems =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private readonly ConditionalWeakTable<WebView, string> _loadedUrls = new ConditionalWeakTable<WebView, string>();
        private readonly ConditionalWeakTable<View, object> _scannedPreviews = new ConditionalWeakTable<View, object>();

        /// <summary>Above 0 while walking inside an element whose line already gives its texts: only targets print.</summary>
        private int _summarized;

        /// <summary>The targets of an open dialog (from First, before End): only they take touches.</summary>
        private (int First, int End)? _dialogTargets;

        public TextScreen(FormsPlatform platform)
        {
            _platform = platform;
        }

        /// <summary>The page the user sees: the top page, through flyout, navigation and tabbed pages.</summary>
        public Page? CurrentPage => Shown(_platform.TopPage);

        public static Page? Shown(Page? page)
        {
            while (true)
            {
                switch (page)
                {
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case MultiPage<Page> multi:
                        page = multi.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        public string Render()
        {
            _targets.Clear();
            _text.Clear();
            _dialogTargets = null;
            var top = _platform.TopPage;
            var page = Shown(top);
            if (page == null)
            {
                _text.AppendLine("=== (no page yet) ===");
                return _text.ToString();
            }

            _text.AppendLine($"=== {page.Title} ({page.GetType().Name}) ===");
            // The flyout's menu button stands in the navigation bar of the detail's root page.
            var navigationBar = NavigationPage.GetHasNavigationBar(page);
            if (navigationBar && FindFlyout(top) is { IsPresented: false, Flyout: not null } flyout
                && (page.Parent is not NavigationPage navigation || navigation.RootPage == page))
                Add("Menu button", () => flyout.IsPresented = true, page);
            if (navigationBar && page.Parent is NavigationPage && NavigationPage.GetTitleView(page) is { } titleView)
                Walk(titleView, 0);
            foreach (var item in page.ToolbarItems)
                Add("Toolbar: " + item.Text, ((IMenuItemController)item).Activate, item);
            Walk(page, 0);
            if (_platform.Alerts.LastOrDefault() is { } alert)
            {
                _text.AppendLine("--- alert ---");
                _text.AppendLine("    " + alert.Title);
                _text.AppendLine("    " + alert.Message?.Replace("\n", "\n    "));
                if (alert.Accept != null) _text.AppendLine("    alert yes: " + alert.Accept);
                _text.AppendLine("    alert no: " + alert.Cancel);
            }

            return _text.ToString();
        }

        public static FlyoutPage? FindFlyout(Page? page)
        {
            for (var element = Shown(page) as Element; element != null; element = element.Parent)
                if (element is FlyoutPage flyout) return flyout;
            return null;
        }

        /// <summary>Carries out one element command (tap, type, toggle, scan, navigate, alert); returns what happened.</summary>
        public string Execute(string verb, string argument)
        {
            if (verb == "alert")
            {
                if (argument != "yes" && argument != "no") return "usage: alert yes|no";
                return _platform.AnswerAlert(argument == "yes") ? "" : "no alert is open";
            }

            // The alert is modal: the page under it takes no touches until it is answered.
            if (_platform.Alerts.Count > 0) return "an alert is open: answer it with alert yes|no";
            var parts = argument.Split(' ', 2);
            if (!int.TryParse(parts[0], out var index) || index < 0 || index >= _targets.Count)
                return $"no element {parts[0]} on the screen";
            if (_dialogTargets is { } dialog && (index < dialog.First || index >= dialog.End))
                return $"element {index} is under the dialog";
            var target = _targets[index];
            var text = parts.Length > 1 ? parts[1] : "";
            if (target.Element is VisualElement { IsEnabled: false })
                return $"element {index} is disabled";
            Action? action = verb switch
            {
                "tap" => target.Tap,
                "type" => target.Type == null ? null : () => target.Type(text),
                "toggle" => target.Toggle,
                "scan" => target.Scan == null ? null : () => target.Scan(text),
                "navigate" => target.Navigate == null ? null : () => target.Navigate(text),
                _ => null,
            };
            if (action == null) return $"element {index} cannot {verb}";
            action();
            return "";
        }

        /// <summary>The QR camera preview on the screen, for `scan TEXT` without an index.</summary>
        public int? ScanTarget => _targets.FindIndex(t => t.Scan != null) is var i && i >= 0 ? i : null;

        private void Walk(Element element, int depth)
        {
            if (element is VisualElement { IsVisible: false }) return;
            var taps = TapsOf(element);
            switch (element)
            {
                case Label label:
                    var text = TextOf(label);
                    if (taps.Count > 0) Add("Label: " + text, () => Tap(taps, label), label, depth);
                    else if (!string.IsNullOrWhiteSpace(text)) Line(text, depth);
                    foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                        if (TapsOf(span) is { Count: > 0 } spanTaps)
                            Add("Link: " + span.Text, () => Tap(spanTaps, label), label, depth + 1);
                    return;
                case Entry entry:
                    Add($"Entry: \"{entry.Text}\" ({entry.Placeholder})", null, entry, depth,
                        type: value => entry.Text = value);
                    return;
                case Editor editor:
                    Add($"Editor: \"{editor.Text}\" ({editor.Placeholder})", null, editor, depth,
                        type: value => editor.Text = value);
                    return;
                case Button button:
                    // Only Clicked, with the button's Command, is sent here; Pressed and Released,
                    // which the Android renderer raises on touch down and touch up, never fire.
                    Add("Button: " + button.Text, button.SendClicked, button, depth);
                    return;
                case Switch toggle:
                    Add("Switch: " + (toggle.IsToggled ? "on" : "off"), null, toggle, depth,
                        toggle: () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox checkBox:
                    Add("CheckBox: " + (checkBox.IsChecked ? "on" : "off"), null, checkBox, depth,
                        toggle: () => checkBox.IsChecked = !checkBox.IsChecked);
                    return;
                case WebView webView:
                    Load(webView);
                    Add("WebView: " + UrlOf(webView), null, webView, depth, navigate: url => Navigate(webView, url));
                    return;
                case ActivityIndicator { IsRunning: true }:
                    Line("(busy)", depth);
                    return;
                case ListView listView:
                    WalkList(listView, depth);
                    return;
                case ItemsView itemsView:
                    WalkItems(itemsView, depth);
                    return;
            }

            var typeName = element.GetType().Name;
            if (typeName == "DialogContainer" && element.GetType().GetProperty("Dialog")?.GetValue(element) is View dialog)
            {
                // Prism's dialog covers the page with a mask: only the dialog takes touches.
                _text.AppendLine("--- dialog (over the page) ---");
                var first = _targets.Count;
                Walk(dialog, depth);
                _dialogTargets = (first, _targets.Count);
                return;
            }

            if (typeName == "QrCodePreview" && element is View preview)
            {
                Add("QR camera preview", null, preview, depth, scan: value => Scan(preview, value));
                return;
            }

            if (typeName == "ZXingBarcodeImageView")
                Line("QR image: " + element.GetType().GetProperty("BarcodeValue")?.GetValue(element), depth);
            if (taps.Count > 0 && element is View view)
            {
                Add("Tap: " + Summary(view), () => Tap(taps, view), view, depth);
                WalkSummarized(view, depth + 1);
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, depth);
        }

        private void WalkSummarized(Element element, int depth, bool self = false)
        {
            _summarized++;
            try
            {
                if (self) Walk(element, depth);
                else
                    foreach (var child in ((IElementController)element).LogicalChildren)
                        Walk(child, depth);
            }
            finally
            {
                _summarized--;
            }
        }

        private void WalkList(ListView listView, int depth)
        {
            var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (!listView.IsGroupingEnabled)
            {
                for (var i = 0; i < items.Count; i++)
                    WalkCell(listView, items[i], -1, i, depth);
                return;
            }

            for (var g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                if (group.HeaderContent != null) WalkCell(null, group.HeaderContent, g, -1, depth);
                for (var i = 0; i < group.Count; i++)
                    WalkCell(listView, group[i], g, i, depth);
            }
        }

        private void WalkCell(ListView? listView, Cell cell, int group, int index, int depth)
        {
            var text = cell switch
            {
                TextCell textCell => string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))),
                ViewCell viewCell => Summary(viewCell.View),
                _ => cell.BindingContext?.ToString() ?? "",
            };
            if (listView == null) Line("Group: " + text, depth);
            else if (group < 0) Add("Item: " + text, () => listView.NotifyRowTapped(index, cell), listView, depth);
            else Add("Item: " + text, () => listView.NotifyRowTapped(group, index, cell), listView, depth);
            if (cell is ViewCell { View: { } cellView }) WalkSummarized(cellView, depth + 1, self: true);
        }

        private void WalkItems(ItemsView itemsView, int depth)
        {
            var source = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var grouped = itemsView is GroupableItemsView { IsGrouped: true } groupable ? groupable : null;
            if (source.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView) Walk(emptyView, depth);
                else if (itemsView.EmptyView != null) Line(itemsView.EmptyView.ToString() ?? "", depth);
                return;
            }

            foreach (var item in source)
            {
                if (grouped == null)
                {
                    WalkItem(itemsView, itemsView.ItemTemplate, item, true, depth);
                    continue;
                }

                WalkItem(itemsView, grouped.GroupHeaderTemplate, item, false, depth);
                foreach (var child in item as IEnumerable ?? Array.Empty<object>())
                    WalkItem(itemsView, itemsView.ItemTemplate, child, true, depth + 1);
            }
        }

        private void WalkItem(ItemsView itemsView, DataTemplate? template, object item, bool selectable, int depth)
        {
            if (template == null)
            {
                if (selectable) Add("Item: " + item, () => Select(itemsView, item), itemsView, depth);
                return;
            }

            var view = Realize(itemsView, template, item);
            if (view == null || !view.IsVisible) return;
            var taps = TapsOf(view);
            var selection = itemsView is SelectableItemsView { SelectionMode: not SelectionMode.None };
            if (selectable && (selection || taps.Count > 0))
                Add("Item: " + Summary(view), () =>
                {
                    Tap(taps, view);
                    Select(itemsView, item);
                }, view, depth);
            else if (!selectable) Line("Group: " + Summary(view), depth);
            else Line("Item: " + Summary(view), depth);
            WalkSummarized(view, depth + 1);
        }

        /// <summary>The item's view made from the template as the items renderer makes it: once per item.</summary>
        private View? Realize(ItemsView itemsView, DataTemplate template, object item)
        {
            // Each item's view is made once and kept, keyed by the item's reference, for as long
            // as the items view lives; the Android renderer recycles item views as the list
            // scrolls, so there a view can be bound to another item.
            var views = _realizedItems.GetValue(itemsView, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            if (views.TryGetValue(item, out var view)) return view;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, itemsView);
            view = template.CreateContent() as View;
            if (view == null) return null;
            view.BindingContext = item;
            itemsView.AddLogicalChild(view);
            views[item] = view;
            return view;
        }

        private static void Select(ItemsView itemsView, object item)
        {
            if (itemsView is not SelectableItemsView selectable) return;
            if (selectable.SelectionMode == SelectionMode.Single) selectable.SelectedItem = item;
            else if (selectable.SelectionMode == SelectionMode.Multiple)
            {
                var selected = selectable.SelectedItems.ToList();
                if (!selected.Remove(item)) selected.Add(item);
                selectable.UpdateSelectedItems(selected);
            }
        }

        private void Load(WebView webView)
        {
            // The web view loads its source once shown; the platform reports the load as a navigation.
            var url = UrlOf(webView);
            if (string.IsNullOrEmpty(url) || _loadedUrls.TryGetValue(webView, out var loaded) && loaded == url) return;
            Navigate(webView, url);
        }

        private void Navigate(WebView webView, string url)
        {
            var source = webView.Source;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            webView.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                _loadedUrls.AddOrUpdate(webView, UrlOf(webView));
                return;
            }

            _loadedUrls.AddOrUpdate(webView, url);
            ((IElementController)webView).SetValueFromRenderer(WebView.SourceProperty, new UrlWebViewSource { Url = url });
            // Nothing is fetched or shown here, and Navigated always reports Success; the Android
            // web view reports a failure or a timeout when a page does not load.
            webView.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, url, WebNavigationResult.Success));
        }

        private static string UrlOf(WebView webView) => webView.Source switch
        {
            UrlWebViewSource url => url.Url,
            HtmlWebViewSource => "(html)",
            _ => "",
        };

        private void Scan(View preview, string value)
        {
            // The camera reports the first code it finds once per preview.
            if (_scannedPreviews.TryGetValue(preview, out _)) return;
            _scannedPreviews.Add(preview, value);
            var command = (ICommand)preview.GetType().GetProperty("OnBarcodeScanned")!.GetValue(preview)!;
            command.Execute(value);
        }

        /// <summary>
        /// Only recognizers that need exactly one tap are collected, so a double-tap recognizer
        /// never fires here, while the Android renderers fire it on a double tap.
        /// </summary>
        private static List<TapGestureRecognizer> TapsOf(Element element) =>
            element is IGestureRecognizers recognizers
                ? recognizers.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == 1).ToList()
                : new List<TapGestureRecognizer>();

        private static void Tap(List<TapGestureRecognizer> taps, View view)
        {
            foreach (var tap in taps) tap.SendTapped(view);
        }

        private static string TextOf(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text ?? "";

        /// <summary>The texts inside a view, for one line of a tappable element or a list item.</summary>
        private static string Summary(Element element)
        {
            var texts = new List<string>();
            Collect(element, texts);
            if (texts.Count == 0) CollectImages(element, texts);
            return string.Join(" | ", texts);
        }

        /// <summary>An element with no text is told by its images, e.g. (Close) for resource://...Resources.Close.svg.</summary>
        private static void CollectImages(Element element, List<string> texts)
        {
            if (element is VisualElement { IsVisible: false }) return;
            var source = element.GetType().GetProperty("Source")?.GetValue(element) switch
            {
                UriImageSource uri => uri.Uri?.ToString(),
                FileImageSource file => file.File,
                _ => null,
            };
            if (!string.IsNullOrEmpty(source))
            {
                var name = Path.GetFileNameWithoutExtension(source.TrimEnd('/'));
                texts.Add("(" + name.Substring(name.LastIndexOf('.') + 1) + ")");
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                CollectImages(child, texts);
        }

        private static void Collect(Element element, List<string> texts)
        {
            if (element is VisualElement { IsVisible: false }) return;
            var text = element switch
            {
                Label label => TextOf(label),
                Button button => button.Text,
                Entry entry => entry.Text ?? entry.Placeholder,
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(text)) texts.Add(text.Trim());
            foreach (var child in ((IElementController)element).LogicalChildren)
                Collect(child, texts);
        }

        private void Line(string text, int depth)
        {
            if (_summarized == 0) _text.Append(' ', 5 + depth * 2).AppendLine(text.Replace("\n", " ").Trim());
        }

        private void Add(string text, Action? tap, Element element, int depth = 0, Action<string>? type = null,
            Action? toggle = null, Action<string>? scan = null, Action<string>? navigate = null)
        {
            var index = _targets.Count;
            _targets.Add(new Target(element, tap, type, toggle, scan, navigate));
            var disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            _text.Append(' ', depth * 2).Append($"[{index}]".PadRight(5)).AppendLine(text.Replace("\n", " ").Trim() + disabled);
        }

        private sealed record Target(Element Element, Action? Tap, Action<string>? Type, Action? Toggle,
            Action<string>? Scan, Action<string>? Navigate);
    }
}
