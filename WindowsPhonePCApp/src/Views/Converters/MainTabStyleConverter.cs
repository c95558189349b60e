/*
 * Picks the active or inactive text style for a tab header by comparing the current main view
 * state with the state named in the converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WindowsPhonePCApp.Models;

namespace WindowsPhonePCApp.Views.Converters
{
    public class MainTabStyleConverter : IValueConverter
    {
        /// <summary>
        /// Both styles are looked up once, when the type is first used, so Application.Current and
        /// its resources must exist by then; a missing key leaves the field null.
        /// </summary>
        private static readonly Style ActiveStyle =Application.Current.TryFindResource("mainTabTextStyle") as Style;
        private static readonly Style InactiveStyle = Application.Current.TryFindResource("inactiveMainTabTextStyle") as Style; 

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tabState = (MainViewState) Enum.Parse(typeof (MainViewState), (string) parameter);
            var currentState = (MainViewState) value;

            if (tabState == currentState)
            {
                return ActiveStyle;
            }

            return InactiveStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
