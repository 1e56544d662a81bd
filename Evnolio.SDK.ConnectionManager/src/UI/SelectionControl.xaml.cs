using System.Windows.Controls;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public partial class SelectionControl : UserControl
    {
        private SelectionControlViewModel viewModel;
        public SelectionControlViewModel ViewModel
        {
            get { return viewModel; }
            // The view model can be set only once; later assignments are ignored while one is
            // held.
            set
            {
                if (viewModel == null)
                {
                    viewModel = value;
                    if (value != null)
                    {
                        DataContext = viewModel;
                    }
                }
            }
        }
        public SelectionControl()
        {
            InitializeComponent();
        }
    }
}
