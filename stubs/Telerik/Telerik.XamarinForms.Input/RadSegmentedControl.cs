// Stand-in for Telerik's RadSegmentedControl: a row of Buttons, one per item of ItemsSource; the
// selected one reads "[item]". Tapping one sets SelectedIndex and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// The selected segment is marked only by brackets around its text in this stub, where
    /// Telerik's control highlights the selected segment with its own background colour.
    /// </summary>
    public class RadSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadSegmentedControl), null,
                propertyChanged: (b, o, n) => ((RadSegmentedControl)b).ShowItems());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadSegmentedControl), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadSegmentedControl)b).OnSelectedIndexChanged((int)o, (int)n));

        readonly StackLayout layout = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly List<string> texts = new List<string>();

        public RadSegmentedControl()
        {
            Content = layout;
        }

        public event EventHandler<ValueChangedEventArgs<int>> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        void ShowItems()
        {
            layout.Children.Clear();
            texts.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var button = new Button();
                int index = texts.Count;
                texts.Add(item?.ToString());
                button.Clicked += (s, e) => SelectedIndex = index;
                layout.Children.Add(button);
            }
            ShowSelection();
        }

        void ShowSelection()
        {
            for (int i = 0; i < layout.Children.Count; i++)
            {
                ((Button)layout.Children[i]).Text = i == SelectedIndex ? "[" + texts[i] + "]" : texts[i];
            }
        }

        void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            ShowSelection();
            SelectionChanged?.Invoke(this, new ValueChangedEventArgs<int>(oldIndex, newIndex));
        }
    }
}
