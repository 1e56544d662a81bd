using System.Windows;
using System.Windows.Controls;

namespace Evnolio.SDK.ConnectionManager.UI
{
    /// <summary>
    /// Tab header that carries an update count for its badge; the count defaults to 0.
    /// </summary>
    public class TabItemWithNotification : TabItem
    {
        public int NotificationCount
        {
            get { return (int)GetValue(NotificationCountProperty); }
            set { SetValue(NotificationCountProperty, value); }
        }

        public static readonly DependencyProperty NotificationCountProperty =
            DependencyProperty.Register("NotificationCount", typeof(int), typeof(TabItemWithNotification));
    }
}
