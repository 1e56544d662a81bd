using System.Windows.Controls;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public partial class ProjectKeySelectionControl : UserControl
    {
        private ProjectKeySelectionViewModel viewModel;
        public ProjectKeySelectionViewModel ViewModel
        {
            get { return viewModel; }
            // Expects a non-null value; the two inner controls each get their own child view
            // model.
            set
            {
                viewModel = value;
                ProjectControl.DataContext = viewModel.ProjectViewModel;
                CellControl.DataContext = viewModel.CellViewModel;
            }
        }
        public ProjectKeySelectionControl()
        {
            InitializeComponent();
        }
    }
}
