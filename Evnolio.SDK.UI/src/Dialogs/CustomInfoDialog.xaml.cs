/*
 * Shows the info dialog bound to the given view model. Whenever the close button's enabled state
 * changes, the button's image switches between the "CloseImage" and "DisabledCloseImage" styles.
 */
using System.Windows;

namespace Evnolio.SDK.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomInfoDialog.xaml
    /// </summary>
    public partial class CustomInfoDialog
    {
        public CustomInfoDialog(CustomInfoDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void CloseBtn_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
                CloseBtnImage.Style = FindResource("CloseImage") as Style;
            else
                CloseBtnImage.Style = FindResource("DisabledCloseImage") as Style;
        }
    }
}
