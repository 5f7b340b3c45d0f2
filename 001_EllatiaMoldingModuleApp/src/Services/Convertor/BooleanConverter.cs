/*
 * A Xamarin.Forms converter that reports whether a bound boolean equals the boolean named in the
 * parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Services.Convertor
{
    public class BooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var boundValue = (bool?)value;
            // The parameter must be "True" or "False" text or bool.Parse throws; a null value
            // never equals it, so false is returned.
            var target = bool.Parse((string)parameter);
            if (boundValue == target)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only true writes the parameter back; false returns Binding.DoNothing, leaving the
            // source unchanged.
            return (bool)value ? bool.Parse((string)parameter) : Binding.DoNothing;
        }
    }
}
