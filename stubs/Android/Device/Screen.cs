// Part of the text-mode device (stand-in for Android's view renderers): writes the current page
// as text, one line per visible view in order, and numbers each view that the user can act on.
// It knows only Xamarin.Forms views; a CollectionView's items are built here from its templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Xamarin.Forms.Platform.Android
{
    // One numbered thing on the screen: a view, a toolbar item, a tab, or an item of a list.
    public class Target
    {
        public int Number { get; internal set; }

        public string Text { get; internal set; }

        public object Element { get; internal set; }

        // For an item of a CollectionView or ListView: the item and the list.
        public object Item { get; internal set; }

        public Element Owner { get; internal set; }
    }

    class Screen
    {
        static readonly ConditionalWeakTable<ItemsView, List<ItemView>> ItemViews = new ConditionalWeakTable<ItemsView, List<ItemView>>();
        readonly StringBuilder _text = new StringBuilder();

        public List<Target> Targets { get; } = new List<Target>();

        public string Text => _text.ToString();

        public void Line(int depth, string text)
        {
            _text.Append(' ', depth * 2).AppendLine(text);
        }

        public void Add(int depth, string text, object element, object item = null, Element owner = null)
        {
            var target = new Target { Number = Targets.Count + 1, Text = text, Element = element, Item = item, Owner = owner };
            Targets.Add(target);
            Line(depth, $"[{target.Number}] {text}");
        }

        public void Page(Page page, int depth)
        {
            if (page == null)
                return;
            if (!string.IsNullOrEmpty(page.Title))
                Line(depth, $"== {page.Title} ==");
            foreach (var item in page.ToolbarItems)
                Add(depth, $"toolbar: {item.Text}{Disabled(item.IsEnabled)}", item);

            switch (page)
            {
                case TabbedPage tabbed:
                    foreach (var child in tabbed.Children)
                        Add(depth, $"tab: {child.Title}{(child == tabbed.CurrentPage ? " (selected)" : "")}", child, null, tabbed);
                    Page(tabbed.CurrentPage, depth + 1);
                    break;
                case NavigationPage navigation:
                    Page(navigation.CurrentPage, depth);
                    break;
                case CarouselPage carousel:
                    Page(carousel.CurrentPage, depth);
                    break;
                case ContentPage content:
                    View(content.Content, depth, false);
                    break;
            }
        }

        // inGroup: the texts of plain labels are already on the line of an enclosing item.
        void View(View view, int depth, bool inGroup)
        {
            if (view == null || !view.IsVisible)
                return;

            var taps = Taps(view);
            switch (view)
            {
                case Label label:
                    if (taps.Count > 0)
                        Add(depth, $"{TapWord(taps)}: {LabelText(label)}", label);
                    else if (!inGroup && LabelText(label).Length > 0)
                        Line(depth, LabelText(label));
                    return;
                case Button button:
                    Add(depth, $"button: {button.Text}{Disabled(button.IsEnabled)}", button);
                    return;
                case ImageButton imageButton:
                    Add(depth, $"image button: {Source(imageButton.Source)}{Disabled(imageButton.IsEnabled)}", imageButton);
                    return;
                case Entry entry:
                    Add(depth, $"entry{Hint(entry.Placeholder)}: {Shown(entry.Text, entry.IsPassword)}{ReadOnly(entry)}", entry);
                    return;
                case Editor editor:
                    Add(depth, $"editor{Hint(editor.Placeholder)}: {Shown(editor.Text, false)}{ReadOnly(editor)}", editor);
                    return;
                case Picker picker:
                    var options = string.Join(" | ", picker.Items.Select((text, i) => $"{i} {text}"));
                    Add(depth, $"picker{Hint(picker.Title)}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)")}  [{options}]{Disabled(picker.IsEnabled)}", picker);
                    return;
                case DatePicker date:
                    // The date is always written as yyyy-MM-dd and the time below as
                    // hours:minutes, whatever DatePicker.Format and TimePicker.Format hold, unlike
                    // Android, where each picker shows its value in its Format.
                    Add(depth, $"date: {date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}{Disabled(date.IsEnabled)}", date);
                    return;
                case TimePicker time:
                    Add(depth, $"time: {time.Time:hh\\:mm}{Disabled(time.IsEnabled)}", time);
                    return;
                case Switch toggle:
                    Add(depth, $"switch: {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle.IsEnabled)}", toggle);
                    return;
                case CheckBox check:
                    Add(depth, $"checkbox: {(check.IsChecked ? "[x]" : "[ ]")}{Disabled(check.IsEnabled)}", check);
                    return;
                case RadioButton radio:
                    Add(depth, $"radio: {(radio.IsChecked ? "(o)" : "( )")} {radio.Content}{Disabled(radio.IsEnabled)}", radio);
                    return;
                case Stepper stepper:
                    Add(depth, $"stepper: {stepper.Value} ({stepper.Minimum}..{stepper.Maximum}){Disabled(stepper.IsEnabled)}", stepper);
                    return;
                case Slider slider:
                    Add(depth, $"slider: {slider.Value} ({slider.Minimum}..{slider.Maximum}){Disabled(slider.IsEnabled)}", slider);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Line(depth, "(busy...)");
                    return;
                case Image image:
                    if (taps.Count > 0)
                        Add(depth, $"{TapWord(taps)}: image {Source(image.Source)}", image);
                    else
                        Line(depth, $"image: {Source(image.Source)}");
                    return;
                case RefreshView refresh:
                    Add(depth, $"refresh{(refresh.IsRefreshing ? " (refreshing)" : "")}{Disabled(refresh.IsEnabled)}", refresh);
                    View(refresh.Content, depth + 1, inGroup);
                    return;
                // A CarouselView, being an ItemsView, has all of its items listed here one after
                // another, unlike Android, where it shows one item at a time.
                case ItemsView items:
                    Items(items, depth);
                    return;
                case ListView list:
                    Rows(list, depth);
                    return;
            }

            if (taps.Count > 0)
            {
                Group(view, depth, TapWord(taps), true, null, null);
                return;
            }
            foreach (var child in Children(view))
                View(child, depth, inGroup);
        }

        // A view with children shown as one line of their texts, followed by the children that
        // the user can act on.
        void Group(View root, int depth, string word, bool actionable, object item, Element owner)
        {
            if (!(root is Layout) || root is RefreshView)
            {
                if (actionable && Taps(root).Count == 0 && root is Label)
                    Add(depth, $"{word}: {Texts(root)}", root, item, owner);
                else
                    View(root, depth, false);
                return;
            }
            if (actionable)
                Add(depth, $"{word}: {Texts(root)}", root, item, owner);
            else
                Line(depth, $"- {Texts(root)}");
            foreach (var child in Children(root))
                View(child, depth + 1, true);
        }

        void Items(ItemsView items, int depth)
        {
            // The header may come from HeaderTemplate, but the footer below is always shown as
            // Footer itself; FooterTemplate is not used here, unlike Android.
            if (items is StructuredItemsView structured)
                Extra(structured.HeaderTemplate == null ? structured.Header : Templated(structured.HeaderTemplate, structured.Header), depth);

            // IsGrouped is not read: with grouping on, each group is taken as one item and no
            // group header or footer is drawn, unlike Android.
            var list = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (list.Count == 0)
                Extra(items.EmptyView, depth);

            var selectable = items as SelectableItemsView;
            var canSelect = selectable != null && selectable.SelectionMode != SelectionMode.None;
            var views = ViewsFor(items, list);
            for (int i = 0; i < list.Count; i++)
            {
                if (!views[i].IsVisible)
                    continue;
                var taps = Taps(views[i]);
                var word = taps.Count > 0 ? TapWord(taps) : "item";
                if (canSelect && IsSelected(selectable, list[i]))
                    word += " (selected)";
                Group(views[i], depth, word, canSelect || taps.Count > 0, list[i], items);
            }

            if (items is StructuredItemsView withFooter)
                Extra(withFooter.Footer, depth);
        }

        // A header built from its template, with the header object as its BindingContext.
        static View Templated(DataTemplate template, object content)
        {
            var view = (View)template.CreateContent();
            view.BindingContext = content;
            return view;
        }

        void Extra(object extra, int depth)
        {
            if (extra is View view)
                View(view, depth, false);
            else if (extra != null)
                Line(depth, extra.ToString());
        }

        /// <summary>
        /// Only ViewCell and TextCell rows are shown (an ImageCell counts as a TextCell, without
        /// its image); a SwitchCell or EntryCell row is left out, and so are the ListView's header
        /// and footer, unlike Android, which draws them all.
        /// </summary>
        void Rows(ListView list, int depth)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                if (cell is ViewCell viewCell)
                    Group(viewCell.View, depth, "item", true, cell, list);
                else if (cell is TextCell textCell)
                    Add(depth, $"item: {textCell.Text} {textCell.Detail}".TrimEnd(), cell, cell, list);
            }
        }

        static bool IsSelected(SelectableItemsView view, object item)
        {
            if (view.SelectionMode == SelectionMode.Multiple)
                return view.SelectedItems?.Contains(item) == true;
            return Equals(view.SelectedItem, item);
        }

        // The views of a CollectionView's items, built from its template with the item as their
        // BindingContext; kept while the item stays in the list.
        static List<View> ViewsFor(ItemsView items, List<object> list)
        {
            // A view is built for every item of the list at once, unlike Android's RecyclerView,
            // which builds views only for the items in sight and reuses them while scrolling.
            var old = ItemViews.GetOrCreateValue(items);
            var now = new List<ItemView>();
            foreach (var item in list)
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                var kept = old.FirstOrDefault(v => Equals(v.Item, item) && v.Template == template);
                if (kept != null)
                {
                    old.Remove(kept);
                    now.Add(kept);
                    continue;
                }
                var content = template?.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                items.AddLogicalChild(view);
                now.Add(new ItemView { Item = item, Template = template, View = view });
            }
            foreach (var gone in old)
                items.RemoveLogicalChild(gone.View);
            old.Clear();
            old.AddRange(now);
            return now.Select(v => v.View).ToList();
        }

        public static IEnumerable<View> Children(Element element)
        {
            var children = ((IElementController)element).LogicalChildren.OfType<View>();
            if (element is Grid)
                children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
            return children;
        }

        static string Texts(View root)
        {
            var texts = new List<string>();
            Collect(root, texts);
            return string.Join(" | ", texts);
        }

        static void Collect(View view, List<string> texts)
        {
            if (view == null || !view.IsVisible || view is ItemsView)
                return;
            if (view is Label label)
            {
                if (LabelText(label).Length > 0)
                    texts.Add(LabelText(label));
                return;
            }
            foreach (var child in Children(view))
                Collect(child, texts);
        }

        public static List<TapGestureRecognizer> Taps(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();

        static string TapWord(List<TapGestureRecognizer> taps)
        {
            var single = taps.Any(t => t.NumberOfTapsRequired <= 1);
            var twice = taps.Any(t => t.NumberOfTapsRequired == 2);
            return single && twice ? "tap/tap2" : twice ? "tap2" : "tap";
        }

        static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            return (text ?? "").Replace("\r\n", " / ").Replace("\n", " / ").Trim();
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return "(none)";
                default: return "(picture)";
            }
        }

        static string Hint(string hint) => string.IsNullOrEmpty(hint) ? "" : $" \"{hint}\"";

        static string Shown(string text, bool password) =>
            password ? new string('*', (text ?? "").Length) : $"\"{text}\"";

        static string ReadOnly(InputView input) =>
            input.IsReadOnly ? " (read-only)" : Disabled(input.IsEnabled);

        static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        class ItemView
        {
            public object Item;
            public DataTemplate Template;
            public View View;
        }
    }
}
