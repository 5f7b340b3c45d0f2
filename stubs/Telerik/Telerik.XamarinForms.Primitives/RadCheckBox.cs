// Stand-in for Telerik's RadCheckBox: a ContentView holding a Xamarin.Forms CheckBox; a change of
// IsChecked raises IsCheckedChanged with the old and new value.
using System;
using Telerik.XamarinForms.Primitives.CheckBox;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// A null IsChecked shows as unchecked here, just as false does, where Telerik's RadCheckBox
    /// draws an indeterminate mark; CheckedSymbolColor, UncheckedColor and Length are stored but
    /// never applied.
    /// </summary>
    public class RadCheckBox : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(RadCheckBox), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadCheckBox)b).OnIsCheckedChanged((bool?)o, (bool?)n));

        readonly Xamarin.Forms.CheckBox checkBox = new Xamarin.Forms.CheckBox();

        public RadCheckBox()
        {
            checkBox.CheckedChanged += (s, e) =>
            {
                if ((IsChecked == true) != e.Value)
                    IsChecked = e.Value;
            };
            Content = checkBox;
        }

        public event EventHandler<IsCheckedChangedEventArgs> IsCheckedChanged;

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color CheckedColor { get => checkBox.Color; set => checkBox.Color = value; }

        public Color CheckedSymbolColor { get; set; }

        public Color UncheckedColor { get; set; }

        public double Length { get; set; }

        void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            checkBox.IsChecked = newValue == true;
            IsCheckedChanged?.Invoke(this, new IsCheckedChangedEventArgs(oldValue, newValue));
        }
    }
}

namespace Telerik.XamarinForms.Primitives.CheckBox
{
    public class IsCheckedChangedEventArgs : EventArgs
    {
        public IsCheckedChangedEventArgs(bool? oldValue, bool? newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool? OldValue { get; }

        public bool? NewValue { get; }
    }
}
