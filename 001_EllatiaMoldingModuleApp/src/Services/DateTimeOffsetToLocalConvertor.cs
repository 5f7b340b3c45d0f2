using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ellatia.MoldingModule.App.Services
{
    public class DateTimeOffsetToLocalConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion from a stored offset time to the tablet's local time
            if (value is DateTimeOffset dateTimeOffset)
                return dateTimeOffset.LocalDateTime;

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion from the tablet's local time back to an offset time
            if (value is DateTime dateTime)
                return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Local));

            return null;
        }
    }
}
