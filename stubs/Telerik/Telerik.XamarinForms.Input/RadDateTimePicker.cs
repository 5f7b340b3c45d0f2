// Stand-in for Telerik's RadDateTimePicker: a DateTime? Date edited with a Xamarin.Forms
// DatePicker and TimePicker; while Date is null a "Select date" Button stands in their place and
// sets Date to DefaultHighlightedDate (or today).
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    /// <summary>
    /// Editing goes through the platform's own DatePicker and TimePicker in this stub, not through
    /// the popup with spinners that Telerik's RadDateTimePicker opens.
    /// </summary>
    public class RadDateTimePicker : ContentView
    {
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(RadDateTimePicker), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadDateTimePicker)b).ShowDate());

        public static readonly BindableProperty DefaultHighlightedDateProperty =
            BindableProperty.Create(nameof(DefaultHighlightedDate), typeof(DateTime?), typeof(RadDateTimePicker), null,
                propertyChanged: (b, o, n) => ((RadDateTimePicker)b).ShowDate());

        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate), typeof(DateTime?), typeof(RadDateTimePicker), null,
                propertyChanged: (b, o, n) => ((RadDateTimePicker)b).datePicker.MinimumDate = (DateTime?)n ?? new DateTime(1900, 1, 1));

        public static readonly BindableProperty MaximumDateProperty =
            BindableProperty.Create(nameof(MaximumDate), typeof(DateTime?), typeof(RadDateTimePicker), null,
                propertyChanged: (b, o, n) => ((RadDateTimePicker)b).datePicker.MaximumDate = (DateTime?)n ?? new DateTime(2100, 12, 31));

        readonly Button selectButton = new Button { Text = "Select date" };
        readonly DatePicker datePicker = new DatePicker();
        readonly TimePicker timePicker;
        bool showing;

        public RadDateTimePicker() : this(true)
        {
        }

        protected RadDateTimePicker(bool withTime)
        {
            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { selectButton, datePicker } };
            selectButton.Clicked += (s, e) => Date = DefaultHighlightedDate ?? DateTime.Today;
            datePicker.DateSelected += (s, e) => Pick();
            if (withTime)
            {
                timePicker = new TimePicker();
                timePicker.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                        Pick();
                };
                layout.Children.Add(timePicker);
            }
            Content = layout;
            ShowDate();
        }

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public DateTime? DefaultHighlightedDate
        {
            get => (DateTime?)GetValue(DefaultHighlightedDateProperty);
            set => SetValue(DefaultHighlightedDateProperty, value);
        }

        public DateTime? MinimumDate
        {
            get => (DateTime?)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public DateTime? MaximumDate
        {
            get => (DateTime?)GetValue(MaximumDateProperty);
            set => SetValue(MaximumDateProperty, value);
        }

        /// <summary>
        /// SpinnerFormat is stored but never read in this stub, unlike Telerik, where it sets the
        /// format of the picker's spinners.
        /// </summary>
        public string SpinnerFormat { get; set; }

        /// <summary>
        /// DisplayStringFormat is stored but never read here, unlike Telerik, where it formats the
        /// date shown in the control.
        /// </summary>
        public string DisplayStringFormat { get; set; }

        void ShowDate()
        {
            var shown = Date ?? DefaultHighlightedDate ?? DateTime.Today;
            showing = true;
            datePicker.Date = shown.Date;
            if (timePicker != null)
                timePicker.Time = shown.TimeOfDay;
            showing = false;
            selectButton.IsVisible = Date == null;
            datePicker.IsVisible = Date != null;
            if (timePicker != null)
                timePicker.IsVisible = Date != null;
        }

        void Pick()
        {
            if (showing)
                return;
            Date = timePicker == null ? datePicker.Date : datePicker.Date + timePicker.Time;
        }
    }

    // Stand-in for Telerik's RadDatePicker: the same picker without the time part.
    public class RadDatePicker : RadDateTimePicker
    {
        public RadDatePicker() : base(false)
        {
        }
    }
}
