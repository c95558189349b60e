/*
 * Multi-binding converter that turns an install task state into display text: the two failed
 * states show the bound error text, and other states are looked up as keys in the localized
 * strings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WindowsPhonePCApp.Localization;
using WindowsPhonePCApp.Models;

namespace WindowsPhonePCApp.Views.Converters
{
    public class InstallTaskStateEnumToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            string error;
            // Expects at least three values, in order: state, error text and substitute key; the
            // state is compared by its ToString name.
            var data = value[0];

            string stateValue = data.ToString();
            if ((string.Compare(stateValue, InstallTaskState.DownloadFailed.ToString()) == 0) || (string.Compare(stateValue, InstallTaskState.TransferFailed.ToString()) == 0))
            {
                error = value[1].ToString();
                
                return error;
            }

            if (string.Compare(stateValue, InstallTaskState.DeviceNotReady.ToString()) == 0)
            {
                // When the device is not ready, the third binding value replaces the state name as
                // the resource key; a key absent from the resources yields null.
                stateValue = value[2].ToString();
            }

            return Strings.ResourceManager.GetString(stateValue, Strings.Culture);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
