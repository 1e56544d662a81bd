/*
 * Code-behind for the selection combo box. It takes its view model once as the data context and
 * forwards text-input previews to the view model's PreviewTextInput callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evnolio.SDK.UI.Controls
{
    /// <summary>
    /// Interaction logic for SelectionControl.xaml
    /// </summary>
    public partial class SelectionControl
    {
        public SelectionControl()
        {
            InitializeComponent();
        }

        private SelectionControlViewModel viewModel;
        public SelectionControlViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Only the first non-null assignment takes effect; later assignments are ignored.
                if (viewModel == null)
                {
                    viewModel = value;
                    if (value != null)
                        DataContext = viewModel;
                }
            }
        }   

        private void SelectionControl_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Reads DataContext rather than the field, so forwarding also works when the data
            // context was set some other way.
            var vm = DataContext as SelectionControlViewModel;
            if (vm != null && vm.PreviewTextInput != null)
            {
                vm.PreviewTextInput();
            }
        }
    }
}
