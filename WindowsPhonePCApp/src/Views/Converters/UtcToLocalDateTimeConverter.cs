/*
 * Treats the bound value's text as a UTC time and returns it converted to local time.
 */
using System;
using System.Windows.Data;

namespace WindowsPhonePCApp.Views.Converters
{
    public class UtcToLocalDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Whatever kind the parse produces is overwritten with Utc before conversion; parsing
            // uses the current culture.
            var utcTime = DateTime.SpecifyKind(DateTime.Parse(value.ToString()), DateTimeKind.Utc);
            return utcTime.ToLocalTime();
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
