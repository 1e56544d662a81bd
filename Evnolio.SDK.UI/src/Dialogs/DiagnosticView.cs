/*
 * Window that runs the diagnostic tests in the background once it has loaded. It enables sending
 * the report when a run returns true. Loaded starts the task. Closing cancels the shared token
 * source and blocks under a wait cursor until the task ends. The task enables SendReport by
 * posting to the UI context captured at load.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Evnolio.Diagnostics;
using Evnolio.Logger;

namespace Evnolio.SDK.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for DiagnosticsDialog.xaml
    /// </summary>
    public partial class DiagnosticView
    {
        #region Fields
        private readonly Evnolio.Diagnostics.Diagnostics diagnostics;
        /// <summary>
        /// One source serves the window's whole lifetime and is cancelled only when closing.
        /// </summary>
        private readonly CancellationTokenSource diagnosticsCancellation = new CancellationTokenSource();
        private Task diagnosticsTask;
        private static readonly ILogger log = LogHelper.GetLogger("SDK.UI|DiagnosticView");
        #endregion

        #region AutoProperties
        public ObservableCollection<TestViewModel> TestViewModels { get; set; }
        #endregion

        public DiagnosticView(EvnolioSDK sdk)
        {
            InitializeComponent();
            diagnostics = new Evnolio.Diagnostics.Diagnostics(sdk);            
            // The window is its own data context, so the test list binds to TestViewModels.
            TestViewModels = diagnostics.GetDiagnosticTests;
            DataContext = this;
        }

        private void SendReportClick(object sender, RoutedEventArgs e)
        {
            diagnostics.SendEmail();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Captured on the UI thread because the task body runs on a pool thread and must
                // not touch SendReport directly.
                var uiContext = SynchronizationContext.Current;
                diagnosticsTask = Task.Run(() =>
                {                   
                    if (diagnostics.RunDiagnostics(diagnosticsCancellation))
                    {
                        // Post does not wait for the UI thread, which may be waiting for this task
                        // in Window_Closing.
                        uiContext.Post(delegate { SendReport.IsEnabled = true; }, null);
                    }                    
                });
            }
            catch (Exception ex)
            {
                // Only failures in starting the task land here; exceptions inside the task surface
                // later through Wait in Window_Closing.
                log.Error(ex);
                MessageBox.Show("Unable to run tests. Please contact Evnolio tech support.");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Cancel only signals the token; Wait then blocks until RunDiagnostics returns,
                // and it rethrows any task failure as an AggregateException, which the catch below
                // logs.
                diagnosticsCancellation.Cancel();
                // The task is null when Loaded never ran.
                diagnosticsTask?.Wait();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show("Unable to run tests. Please contact Evnolio tech support.");
            }
            finally
            {
                // Runs in finally, so the cursor is restored even when waiting fails.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
