/*
 * Shows an element only when the bound device state equals the state named by the converter
 * parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Device;
using WindowsPhonePCApp.Models;
using WindowsPhonePCApp.Utility;

namespace WindowsPhonePCApp.Views.Converters
{
    public class DeviceStateToVisibilityConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter name is parsed ignoring case; a null parameter or a name that is not a
            // DeviceState member throws instead of collapsing.
            return (DeviceState) value ==
                   (DeviceState) Enum.Parse(typeof (DeviceState), parameter.ToString(), true)
                       ? Visibility.Visible
                       : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
