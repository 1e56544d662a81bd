/*
 * Error dialog that wraps each Error in an ErrorViewModel and hands them to an
 * ErrorDialogViewModel, which groups them by type. Clicking a row toggles its details. The receive
 * button closes the dialog with DialogResult true. Each mouse-wheel event scrolls one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evnolio.SDK.ConnectionManager;

namespace Evnolio.SDK.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog
    {
        public ErrorDialog(List<Error> errors, bool isSendReceiveEnabled, ConnectionDirection direction)
        {
            InitializeComponent();

            // A null errors list throws here from Select.
            var errorViewModels = errors.Select(item => new ErrorViewModel(item)).ToList();

            DataContext = new ErrorDialogViewModel(errorViewModels, isSendReceiveEnabled, direction);
        }

        private void Receive_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ErrorGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The click can land on a nested element, so the code walks up to the containing list
            // row.
            var item = Utils.FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);

            if (item != null)
            {
                var errorVM = item.DataContext as ErrorViewModel;
                // Rows without details text do not toggle.
                if (errorVM != null && !String.IsNullOrEmpty(errorVM.ErrorDetails))
                {
                    errorVM.ErrorDetailsVisible = !errorVM.ErrorDetailsVisible;
                }
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative delta means the wheel rolled toward the user, so the view scrolls down;
            // each event moves one line whatever the delta size.
            if (e.Delta < 0)
            {
                ScrollViewer.LineDown();
            }
            else
            {
                ScrollViewer.LineUp();
            }

        }
    }
}
