/*
 * Formats a byte count as text such as 1.5KB, dividing by 1024 per step up to TB and keeping one
 * decimal by truncation; zero yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WindowsPhonePCApp.Views.Converters
{
    class SpaceULongToDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            ulong totalSpaceInBytes = (ulong)value;
            string unit="bytes";
            if(totalSpaceInBytes > 0)
            {
                float totalSpaceBytes = (float)totalSpaceInBytes;

                // Each step divides only when the value is strictly above 1024, so exactly 1024
                // bytes stays 1024bytes.
                if (totalSpaceBytes > 1024)
                {
                    totalSpaceBytes = totalSpaceBytes / 1024;
                    unit = "KB";
                }

                if (totalSpaceBytes > 1024)
                {
                    totalSpaceBytes = totalSpaceBytes / 1024;
                    unit = "MB";
                }

                if (totalSpaceBytes > 1024)
                {
                    totalSpaceBytes = totalSpaceBytes / 1024;
                    unit = "GB";
                }

                if (totalSpaceBytes > 1024)
                {
                    totalSpaceBytes = totalSpaceBytes / 1024;
                    unit = "TB";
                }
                // Truncates rather than rounds to one decimal: 1,610,612,736 bytes becomes 1.5
                // after three divisions, giving 1.5GB, and 1.59 would also show as 1.5. The number
                // is formatted with the current culture.
                result = ((int)(totalSpaceBytes * 10) / 10f).ToString() + unit;
            }
            
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
