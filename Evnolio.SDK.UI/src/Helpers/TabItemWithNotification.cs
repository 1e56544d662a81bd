/*
 * A TabItem with a bindable integer NotificationCount property. A template or binding can use it
 * to show a count.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evnolio.SDK.UI.Helpers
{
    public class TabItemWithNotification : TabItem
    {
        /// <summary>
        /// No default value is registered, so the count starts at 0, the default for int.
        /// </summary>
        public static readonly DependencyProperty NotificationCountProperty =
            DependencyProperty.Register("NotificationCount", typeof (int), typeof (TabItemWithNotification));

        public int NotificationCount
        {
            get { return (int)GetValue(NotificationCountProperty); }
            set { SetValue(NotificationCountProperty, value); }
        }
    }
}
