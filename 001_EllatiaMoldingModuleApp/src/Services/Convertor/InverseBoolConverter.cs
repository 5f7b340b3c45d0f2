/*
 * A Xamarin.Forms converter that negates a boolean in both binding directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Services.Convertor
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion from boolean to inverse boolean
            if (value == null)
                return false;

            // Null was mapped to false above, not to true; any non-bool value throws
            // InvalidCastException here.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion from inverse boolean to boolean
            if (value == null)
                return false;

            // Negating twice restores the original, so the same step serves the way back; null
            // again yields false.
            return !(bool)value;
        }
    }
}
