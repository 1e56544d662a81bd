/*
 * Shows a WPF update prompt built from an SDK instance. The constructor asks
 * EvnolioLinkSDKExtension for a download URI and a release-notes URI, and the click handlers open
 * them with Process.Start. SetOwner attaches the window to a native owner handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Diagnostics;

namespace Evnolio.SDK.Extension
{
    /// <summary>
    /// Interaction logic for UpdatePrompt.xaml
    /// </summary>
    internal partial class UpdatePrompt : Window
    {
        /// <summary>
        /// Set once in the constructor and read only by the click handlers.
        /// </summary>
        private Uri downloadUri;
        private Uri releaseNotesUri;

        public UpdatePrompt(IEvnolioSDK sdk)
        {
            InitializeComponent();
            downloadUri = EvnolioLinkSDKExtension.GetDownloadUri(sdk);
            releaseNotesUri = EvnolioLinkSDKExtension.GetReleaseNotesUri(sdk);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        ///<summary>
        ///<param name="ownerWindowHandle">
        ///The handle of the CAD application window that will own this window. 
        ///</param>
        ///</summary>
        internal void SetOwner(IntPtr ownerWindowHandle)
        {
            // WindowInteropHelper lets a Win32 handle, not just a WPF Window, own this prompt;
            // call SetOwner before showing the window.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            helper.Owner = ownerWindowHandle;
        }

        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            // The prompt stays open after the release notes open, so the user can still choose to
            // download.
            Process.Start(releaseNotesUri.ToString());
        }

        private void DownloadBtnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the release-notes link, this closes the prompt after starting the download.
            Process.Start(downloadUri.ToString());
            Close();
        }

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
