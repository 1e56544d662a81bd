using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evnolio.SDK.ConnectionManager.UI
{
    /// <summary>
    /// Inverse of the usual mapping: true collapses and false shows. Null, or text that does not
    /// parse as a bool, gives Collapsed for null and Visible otherwise.
    /// </summary>
    public class ReversedBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            bool isVisible;
            bool.TryParse(value.ToString(), out isVisible);
            return isVisible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
