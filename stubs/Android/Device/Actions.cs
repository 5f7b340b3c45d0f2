// Part of the text-mode device (stand-in for touch and keyboard on Android's views): what a tap,
// a double tap, typing, picking or setting a value does to a Xamarin.Forms view, done as the
// Android renderers do it (the view's Send... methods, or its bound properties).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    static class Actions
    {
        public static void Do(Target target, string verb, string value)
        {
            switch (verb)
            {
                case "tap":
                case "tab":
                    Tap(target, 1);
                    break;
                case "tap2":
                    Tap(target, 2);
                    break;
                case "type":
                    Type(target.Element, value);
                    break;
                case "pick":
                    Pick(target.Element, value);
                    break;
                case "set":
                    Set(target.Element, value);
                    break;
                case "refresh":
                    if (!(target.Element is RefreshView refresh))
                        throw new DeviceException($"[{target.Number}] cannot be refreshed.");
                    Refresh(refresh);
                    break;
            }
        }

        static void Tap(Target target, int taps)
        {
            var element = target.Element;
            // Here a tap on a disabled view throws a DeviceException, whereas on an Android device
            // the same tap does nothing.
            if (element is VisualElement visual && !visual.IsEnabled)
                throw new DeviceException($"[{target.Number}] is disabled.");

            if (element is View view)
            {
                var recognizers = Screen.Taps(view).Where(t => Math.Max(1, t.NumberOfTapsRequired) == taps).ToList();
                foreach (var recognizer in recognizers)
                    recognizer.SendTapped(view);
                if (recognizers.Count > 0)
                    return;
            }

            if (taps == 1 && target.Owner is SelectableItemsView items)
            {
                Select(items, target.Item);
                return;
            }
            if (taps == 1 && target.Owner is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                list.NotifyRowTapped(cells.IndexOf((Cell)target.Item), (Cell)target.Item);
                return;
            }
            if (taps == 1)
            {
                switch (element)
                {
                    case ToolbarItem item:
                        if (!item.IsEnabled)
                            throw new DeviceException($"[{target.Number}] is disabled.");
                        ((IMenuItemController)item).Activate();
                        return;
                    case Page child when target.Owner is TabbedPage tabbed:
                        tabbed.CurrentPage = child;
                        return;
                    case Button button:
                        button.SendClicked();
                        return;
                    case ImageButton imageButton:
                        imageButton.SendClicked();
                        return;
                    case Switch toggle:
                        FromUser(toggle, Switch.IsToggledProperty, !toggle.IsToggled);
                        return;
                    case CheckBox check:
                        FromUser(check, CheckBox.IsCheckedProperty, !check.IsChecked);
                        return;
                    case RadioButton radio:
                        FromUser(radio, RadioButton.IsCheckedProperty, true);
                        return;
                    case RefreshView refresh:
                        Refresh(refresh);
                        return;
                }
            }
            throw new DeviceException($"[{target.Number}] does nothing on {(taps == 2 ? "a double tap" : "a tap")}{Hint(element, taps)}.");
        }

        static string Hint(object element, int taps)
        {
            if (element is InputView)
                return " (type N TEXT)";
            if (element is Picker)
                return " (pick N INDEX)";
            if (element is DatePicker || element is TimePicker || element is Stepper || element is Slider)
                return " (set N VALUE)";
            if (taps == 1 && element is View view && Screen.Taps(view).Any(t => t.NumberOfTapsRequired == 2))
                return " (tap2 N)";
            return "";
        }

        static void Select(SelectableItemsView items, object item)
        {
            if (items.SelectionMode == SelectionMode.Multiple)
            {
                if (!items.SelectedItems.Remove(item))
                    items.SelectedItems.Add(item);
            }
            else
            {
                FromUser(items, SelectableItemsView.SelectedItemProperty, item);
            }
        }

        static void Refresh(RefreshView refresh)
        {
            if (!refresh.IsEnabled)
                throw new DeviceException("The refresh is disabled.");
            FromUser(refresh, RefreshView.IsRefreshingProperty, true);
        }

        static void Type(object element, string text)
        {
            switch (element)
            {
                case Entry entry when !entry.IsReadOnly && entry.IsEnabled:
                    FromUser(entry, Entry.TextProperty, text);
                    // Here Completed is raised as soon as the text is set. On Android, an Entry
                    // raises it only when the user presses the return key.
                    entry.SendCompleted();
                    break;
                case Editor editor when !editor.IsReadOnly && editor.IsEnabled:
                    FromUser(editor, Editor.TextProperty, text);
                    // Here Completed is raised right after typing. On Android, an Editor raises it
                    // when it loses focus.
                    editor.SendCompleted();
                    break;
                default:
                    throw new DeviceException("Only an enabled entry or editor takes typing.");
            }
        }

        static void Pick(object element, string value)
        {
            if (!(element is Picker picker) || !picker.IsEnabled)
                throw new DeviceException("Only an enabled picker is picked from (set N VALUE for others).");
            if (!int.TryParse(value, out var index))
                index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase)));
            if (index < 0 || index >= picker.Items.Count)
                throw new DeviceException($"The picker has items 0 to {picker.Items.Count - 1}.");
            FromUser(picker, Picker.SelectedIndexProperty, index);
        }

        static void Set(object element, string value)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
                throw new DeviceException("It is disabled.");
            var culture = CultureInfo.InvariantCulture;
            switch (element)
            {
                case InputView _:
                    Type(element, value);
                    break;
                case Picker _:
                    Pick(element, value);
                    break;
                case DatePicker date:
                    FromUser(date, DatePicker.DateProperty, DateTime.Parse(value, culture).Date);
                    break;
                case TimePicker time:
                    FromUser(time, TimePicker.TimeProperty, TimeSpan.Parse(value, culture));
                    break;
                case Switch toggle:
                    FromUser(toggle, Switch.IsToggledProperty, On(value));
                    break;
                case CheckBox check:
                    FromUser(check, CheckBox.IsCheckedProperty, On(value));
                    break;
                case RadioButton radio:
                    FromUser(radio, RadioButton.IsCheckedProperty, On(value));
                    break;
                case Stepper stepper:
                    FromUser(stepper, Stepper.ValueProperty, double.Parse(value, culture));
                    break;
                case Slider slider:
                    FromUser(slider, Slider.ValueProperty, double.Parse(value, culture));
                    break;
                default:
                    throw new DeviceException("It takes no value.");
            }
        }

        // As a renderer sets a value: the view's one-way bindings stay in place.
        static void FromUser(Element element, BindableProperty property, object value)
        {
            ((IElementController)element).SetValueFromRenderer(property, value);
        }

        static bool On(string value)
        {
            switch ((value ?? "").Trim().ToLowerInvariant())
            {
                case "on":
                case "true":
                case "yes":
                case "1":
                    return true;
                case "off":
                case "false":
                case "no":
                case "0":
                    return false;
            }
            throw new DeviceException("Say on or off.");
        }
    }
}
