// Stand-in for Telerik's RadDataGrid columns: the value at PropertyName (a property path) under
// HeaderText, formatted with CellContentFormat; a time column shows the time of day by default.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataGrid
{
    public abstract class DataGridColumn : BindableObject
    {
        public static readonly BindableProperty PropertyNameProperty =
            BindableProperty.Create(nameof(PropertyName), typeof(string), typeof(DataGridColumn), null);

        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(DataGridColumn), null);

        public static readonly BindableProperty CellContentFormatProperty =
            BindableProperty.Create(nameof(CellContentFormat), typeof(string), typeof(DataGridColumn), null);

        public static readonly BindableProperty CanUserEditProperty =
            BindableProperty.Create(nameof(CanUserEdit), typeof(bool), typeof(DataGridColumn), true);

        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(DataGridColumn), true);

        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(double), typeof(DataGridColumn), -1d);

        public string PropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public string CellContentFormat
        {
            get => (string)GetValue(CellContentFormatProperty);
            set => SetValue(CellContentFormatProperty, value);
        }

        public bool CanUserEdit
        {
            get => (bool)GetValue(CanUserEditProperty);
            set => SetValue(CanUserEditProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        internal string Format(object value)
        {
            if (value == null)
                return null;
            if (!string.IsNullOrEmpty(CellContentFormat))
                return string.Format(CultureInfo.CurrentCulture, CellContentFormat, value);
            return FormatDefault(value);
        }

        internal virtual string FormatDefault(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class DataGridTextColumn : DataGridColumn
    {
    }

    public class DataGridNumericalColumn : DataGridColumn
    {
    }

    public class DataGridBooleanColumn : DataGridColumn
    {
    }

    public class DataGridTimeColumn : DataGridColumn
    {
        internal override string FormatDefault(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime.ToString("t", CultureInfo.CurrentCulture);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.ToString("t", CultureInfo.CurrentCulture);
                case TimeSpan timeSpan:
                    return timeSpan.ToString(@"hh\:mm", CultureInfo.CurrentCulture);
                default:
                    return base.FormatDefault(value);
            }
        }
    }
}
