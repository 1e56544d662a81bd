/*
 * Code-behind for a tab that hosts the connection manager and key manager views. Init must be
 * called with the tab view model: it becomes this control's DataContext and also supplies the
 * DataContexts of the two child views. The two direction buttons hide the connection manager by
 * clearing IsCMVisible and set a direction, but refuse with a message while any connection is
 * being edited. The close button shows the connection manager again.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Evnolio.SDK.ConnectionManager;
using Evnolio.SDK.UI.Properties;
using System.Linq;

namespace Evnolio.SDK.UI.Controls.ConnectionManager
{
    public partial class EvnolioTabView
    {
        private EvnolioTabViewModel viewModel;
        internal EvnolioTabViewModel ViewModel
        {
            get { return viewModel; }
        }

        public EvnolioTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CloseBtn_OnClick uses the field set here, while the direction buttons read DataContext,
        /// so both rely on Init having run.
        /// </summary>
        public void Init(EvnolioTabViewModel viewModel)
        {
            this.viewModel = viewModel;
            this.DataContext = viewModel;

            this.ConnectionManagerView.DataContext = this.viewModel.ConnectionManagerViewModel;
            this.KeyManagerView.DataContext = this.viewModel.KeyManagerViewModel;
        }

        private void FromEvnolioBtn_OnClick(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as EvnolioTabViewModel;
            if (context == null)
            {
                return;
            }
            
            // EditConnectionDetails is the state ConnectionView's edit menu item sets. While any
            // connection is in it, switching is refused.
            if (context.ConnectionManager.ConnectionViewModels.Any(x => x.State == State.EditConnectionDetails))
            {
                MessageBox.Show(Properties.Resources.MsgEditModeIsRunning);
                return;
            }

            context.IsCMVisible = false;
            // "From" sets Write here, and "to" sets Read in ToEvnolioBtn_OnClick.
            context.Direction = ConnectionDirection.Write;
        }

        private void ToEvnolioBtn_OnClick(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as EvnolioTabViewModel;
            if (context == null)
            {
                return;
            }

            if (context.ConnectionManager.ConnectionViewModels.Any(x => x.State == State.EditConnectionDetails))
            {
                MessageBox.Show(Properties.Resources.MsgEditModeIsRunning);
                return;
            }

            context.IsCMVisible = false;
            context.Direction = ConnectionDirection.Read;
        }

        private void CloseBtn_OnClick(object sender, RoutedEventArgs e)
        {
            viewModel.IsCMVisible = true;
        }
    }
}
