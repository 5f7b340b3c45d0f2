// Stand-in for Telerik's RadSignaturePad: there is no pen here, so a "Sign here" Button records a
// stroke and raises StrokeCompleted; ClearCommand clears; SaveImageAsync writes a blank PNG.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// BorderColor and BorderThickness are stored but never drawn in this stub, unlike Telerik's
    /// RadSignaturePad, which draws a border around the pad from them.
    /// </summary>
    public class RadSignaturePad : ContentView
    {
        // A 200x80 white PNG.
        const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAMgAAABQCAIAAADTD63nAAAApElEQVR42u3SMQ0AAAzDsPIn3R7DsM+GECWFB5EAY2EsjAXGwlgYC4yFsTAWGAtjYSwwFsbCWGAsjIWxwFgYC2OBsTAWxgJjYSyMBcbCWBgLjIWxMBYYC2NhLDAWxsJYYCyMhbHAWBgLY4GxMBbGAmNhLIwFxsJYGAuMhbEwFhgLY2EsMBbGwlhgLIyFscBYGAtjgbEwFsYCY2EsjAXGwlgYC84AM7fPZ5DGSsQAAAAASUVORK5CYII=";

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadSignaturePad), Color.Default);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(RadSignaturePad), 0d);

        readonly Button signButton = new Button();
        int strokes;

        public RadSignaturePad()
        {
            signButton.Clicked += (s, e) =>
            {
                strokes++;
                ShowStrokes();
                StrokeCompleted?.Invoke(this, EventArgs.Empty);
            };
            ClearCommand = new Command(() =>
            {
                strokes = 0;
                ShowStrokes();
            });
            ShowStrokes();
            Content = signButton;
        }

        public event EventHandler StrokeCompleted;

        public ICommand ClearCommand { get; }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// The settings argument is ignored, and the same blank image is written whatever was
        /// signed, unlike Telerik, which renders the drawn strokes in the requested format, scale
        /// and colours.
        /// </summary>
        public async Task SaveImageAsync(Stream outputStream, SaveImageSettings settings)
        {
            var bytes = Convert.FromBase64String(BlankPng);
            await outputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        void ShowStrokes()
        {
            signButton.Text = strokes == 0 ? "Sign here" : $"Signed ({strokes} strokes)";
        }
    }

    public enum ImageFormat
    {
        Png,
        Jpeg
    }

    public class SaveImageSettings
    {
        public ImageFormat ImageFormat { get; set; }

        public double ScaleFactor { get; set; }

        public double ImageQuality { get; set; }

        public Color BackgroundColor { get; set; }

        public Color StrokeColor { get; set; }

        public double StrokeThickness { get; set; }
    }
}
