// Stand-in for Telerik's RadEntry: a Xamarin.Forms Entry whose watermark is the Entry's
// placeholder; BorderStyle is kept as a property.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// BorderStyle is only stored in this stub and never drawn, unlike Telerik's RadEntry, which
    /// draws its border from BorderColor and BorderThickness.
    /// </summary>
    public class RadEntry : Entry
    {
        public static readonly BindableProperty WatermarkTextProperty =
            BindableProperty.Create(nameof(WatermarkText), typeof(string), typeof(RadEntry), null,
                propertyChanged: (b, o, n) => ((RadEntry)b).Placeholder = (string)n);

        public static readonly BindableProperty WatermarkTextColorProperty =
            BindableProperty.Create(nameof(WatermarkTextColor), typeof(Color), typeof(RadEntry), Color.Default,
                propertyChanged: (b, o, n) => ((RadEntry)b).PlaceholderColor = (Color)n);

        public static readonly BindableProperty BorderStyleProperty =
            BindableProperty.Create(nameof(BorderStyle), typeof(BorderStyle), typeof(RadEntry), null);

        public string WatermarkText
        {
            get => (string)GetValue(WatermarkTextProperty);
            set => SetValue(WatermarkTextProperty, value);
        }

        public Color WatermarkTextColor
        {
            get => (Color)GetValue(WatermarkTextColorProperty);
            set => SetValue(WatermarkTextColorProperty, value);
        }

        public BorderStyle BorderStyle
        {
            get => (BorderStyle)GetValue(BorderStyleProperty);
            set => SetValue(BorderStyleProperty, value);
        }
    }

    public class BorderStyle
    {
        public Color BorderColor { get; set; }

        public double BorderThickness { get; set; }
    }
}
