// Stand-in for Telerik's RadNumericInput: a double? Value kept within Minimum..Maximum, typed into
// a numeric Entry or stepped by Step with the "-" and "+" Buttons; StringFormat shows it formatted.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// StringFormat is shown in a separate Label beside the Entry in this stub, while the Entry
    /// keeps the plain number; Telerik's RadNumericInput applies StringFormat to the value
    /// displayed in the input itself.
    /// </summary>
    public class RadNumericInput : ContentView
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double?), typeof(RadNumericInput), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadNumericInput)b).ShowValue(),
                coerceValue: (b, v) => ((RadNumericInput)b).Clamp((double?)v));

        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create(nameof(Minimum), typeof(double), typeof(RadNumericInput), double.MinValue,
                propertyChanged: (b, o, n) => ((RadNumericInput)b).Reclamp());

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double), typeof(RadNumericInput), double.MaxValue,
                propertyChanged: (b, o, n) => ((RadNumericInput)b).Reclamp());

        public static readonly BindableProperty StepProperty =
            BindableProperty.Create(nameof(Step), typeof(double), typeof(RadNumericInput), 1d);

        public static readonly BindableProperty StringFormatProperty =
            BindableProperty.Create(nameof(StringFormat), typeof(string), typeof(RadNumericInput), null,
                propertyChanged: (b, o, n) => ((RadNumericInput)b).ShowValue());

        readonly Entry entry = new Entry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand };
        readonly Label formatted = new Label { VerticalOptions = LayoutOptions.Center, IsVisible = false };
        bool showing;

        public RadNumericInput()
        {
            var decrease = new Button { Text = "-" };
            decrease.Clicked += (s, e) => Value = (Value ?? 0) - Step;
            var increase = new Button { Text = "+" };
            increase.Clicked += (s, e) => Value = (Value ?? 0) + Step;
            entry.TextChanged += OnTextChanged;
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { decrease, entry, increase, formatted }
            };
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Step
        {
            get => (double)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        public string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        double? Clamp(double? value)
        {
            if (value == null)
                return null;
            return Math.Min(Maximum, Math.Max(Minimum, value.Value));
        }

        void Reclamp()
        {
            if (Value != Clamp(Value))
                Value = Clamp(Value);
        }

        static double? Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
                return value;
            return double.NaN;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (showing)
                return;
            double? typed = Parse(e.NewTextValue);
            if (typed.HasValue && double.IsNaN(typed.Value))
                return;
            Value = typed;
            if (Value != typed)
                ShowValue();
        }

        void ShowValue()
        {
            showing = true;
            if (Parse(entry.Text) != Value)
                entry.Text = Value?.ToString(CultureInfo.CurrentCulture);
            showing = false;
            formatted.IsVisible = StringFormat != null && Value != null;
            formatted.Text = formatted.IsVisible ? string.Format(CultureInfo.CurrentCulture, StringFormat, Value) : null;
        }
    }
}
