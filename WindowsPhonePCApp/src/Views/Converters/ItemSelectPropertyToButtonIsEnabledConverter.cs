/*
 * Enables a button only when both bound values are true; each must be a boxed bool, so an unset
 * binding value fails the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WindowsPhonePCApp.Views.Converters
{
    public class ItemSelectPropertyToButtonIsEnabledConverter:IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        { 
            return (bool)value[0] && (bool)value[1];
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
