/*
 * Shows a tab's content only when the current main view state equals the state named by the
 * converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WindowsPhonePCApp.Models;

namespace WindowsPhonePCApp.Views.Converters
{
    public class MainTabEnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unlike the device state converter, parsing here is case-sensitive and the parameter
            // must be a string; an unknown name throws.
            var tabState = (MainViewState)Enum.Parse(typeof(MainViewState), (string)parameter);
            var currentState = ((MainViewState) value);

            if (tabState == currentState)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
