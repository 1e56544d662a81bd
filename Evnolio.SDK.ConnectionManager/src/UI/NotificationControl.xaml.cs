/*
 * A thin view that creates its own NotificationControlViewModel, uses it as the DataContext, and
 * passes connection, status and progress calls on to it.
 */
using System.Windows.Controls;


namespace Evnolio.SDK.ConnectionManager.UI
{
    public partial class NotificationControl : UserControl
    {
        public NotificationControlViewModel ViewModel { get; set; }

        public NotificationControl()
        {
            InitializeComponent();
            ViewModel = new NotificationControlViewModel();
            DataContext = ViewModel;
        }

        public void SetConnection(EvnolioConnection activeConnection)
        {
            ViewModel.SetConnection(activeConnection);
            // Progress is reset after the connection is set because the view model's Progress
            // setter ignores every value while no connection is present.
            ViewModel.Progress = 0;
            ViewModel.UpdateStatus();
        }

        public void UpdateStatus()
        {
            ViewModel.UpdateStatus();
        }

        public void StartProgress()
        {
            ViewModel.StartProgress();
        }

        public void EndProgress()
        {
            ViewModel.EndProgress();
        }
    }
}
