using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evnolio.SDK.ConnectionManager.UI
{
    /// <summary>
    /// Shows the badge only for counts from 1 to 99; 0 and 100 or more are collapsed. A non-int,
    /// non-null value throws on the cast.
    /// </summary>
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            int itemCount = (int)value;
            if (itemCount > 0 && itemCount < 100)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
