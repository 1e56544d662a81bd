/*
 * Attached properties that give a PasswordBox a watermark. Watermark holds the text, and
 * ShowWatermark says whether it should appear, for styles or templates to bind to. Setting
 * Watermark on a PasswordBox hooks that box's events. From then on, ShowWatermark follows whether
 * the box is empty and is forced false whenever the box gains focus. The handlers are static and
 * shared by every box, and each finds its box through the sender.
 */
namespace Evnolio.SDK.Extension
{
    using System.Windows;
    using System.Windows.Controls;

    public class PasswordBoxHelper
    {
        /// <summary>
        /// Defaults to null, and the change callback runs only when the value actually changes, so
        /// a box is hooked the first time it gets a non-null watermark.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(PasswordBoxHelper), new UIPropertyMetadata(null, WatermarkChanged));
        /// <summary>
        /// Defaults to false. The handlers below set it, though it can also be set directly.
        /// </summary>
        public static readonly DependencyProperty ShowWatermarkProperty = DependencyProperty.RegisterAttached("ShowWatermark", typeof(bool), typeof(PasswordBoxHelper), new UIPropertyMetadata(false));

        public static string GetWatermark(DependencyObject obj)
        {
            return (string)obj.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject obj, string value)
        {
            obj.SetValue(WatermarkProperty, value);
        }

        public static bool GetShowWatermark(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowWatermarkProperty);
        }

        public static void SetShowWatermark(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowWatermarkProperty, value);
        }

        /// <summary>
        /// Targets that are not PasswordBoxes accept the value but get no behavior. The initial
        /// state is computed at once, so an empty box shows the watermark before any event fires.
        /// </summary>
        private static void WatermarkChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var pwdBox = obj as PasswordBox;
            if (pwdBox == null)
                return;

            CheckShowWatermark(pwdBox);
            // Every box gets the handlers, once each: they are removed first, so a second change
            // of the watermark adds none twice.
            pwdBox.PasswordChanged -= pwd_PasswordChanged;
            pwdBox.Loaded -= pwd_Loaded;
            pwdBox.Unloaded -= pwd_Unloaded;
            pwdBox.LostFocus -= pwd_LostFocus;
            pwdBox.GotFocus -= pwd_GotFocus;
            pwdBox.PasswordChanged += pwd_PasswordChanged;
            pwdBox.Loaded += pwd_Loaded;
            pwdBox.Unloaded += pwd_Unloaded;
            pwdBox.LostFocus += pwd_LostFocus;
            pwdBox.GotFocus += pwd_GotFocus;
        }

        /// <summary>
        /// Hides the watermark while the box has focus, even if it is empty. The cast relies on
        /// WatermarkChanged subscribing only PasswordBoxes.
        /// </summary>
        private static void pwd_GotFocus(object sender, RoutedEventArgs e)
        {
            var pwdBox = (PasswordBox)sender;
            pwdBox.SetValue(ShowWatermarkProperty, false);
        }

        private static void pwd_LostFocus(object sender, RoutedEventArgs e)
        {
            var pwdBox = sender as PasswordBox;
            if (pwdBox == null)
                return;

            CheckShowWatermark(pwdBox);
        }

        /// <summary>
        /// Compares against string.Empty: an empty password gives true, and any character gives
        /// false.
        /// </summary>
        private static void CheckShowWatermark(PasswordBox pwdBox)
        {
            pwdBox.SetValue(ShowWatermarkProperty, pwdBox.Password == string.Empty);
        }

        private static void pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwdBox = sender as PasswordBox;
            if (pwdBox == null)
                return;

            CheckShowWatermark(pwdBox);
        }

        private static void pwd_Unloaded(object sender, RoutedEventArgs e)
        {
            var pwdBox = sender as PasswordBox;
            if (pwdBox == null)
                return;

            // Only PasswordChanged is detached, until the box is loaded again; the focus handlers
            // stay attached.
            pwdBox.PasswordChanged -= pwd_PasswordChanged;
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription, and it re-attaches what Unloaded
        /// detached when the box is loaded again.
        /// </summary>
        private static void pwd_Loaded(object sender, RoutedEventArgs e)
        {
            var pwdBox = (PasswordBox)sender;
            pwdBox.PasswordChanged -= pwd_PasswordChanged;
            pwdBox.PasswordChanged += pwd_PasswordChanged;
        }
    }
}
