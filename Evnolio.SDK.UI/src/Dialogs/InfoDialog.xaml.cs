/*
 * Code-behind for a frameless dialog with two modes, picked by the constructor. The SDK-only
 * constructor sets up the update view. It stores the download and release-notes URIs that the
 * download and release-notes handlers open. The plugin constructor fills the about view with a
 * link and version lines, and the copy button puts them on the clipboard. Each handler relies on
 * fields that only its own constructor sets.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Evnolio.SDK.UI.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using Evnolio.SDK.UI.Properties;
using System.Windows.Interop;

namespace Evnolio.SDK.UI.Dialogs
{
    public partial class InfoDialog
    {
        private readonly EvnolioSDK sdk;

        private string urlAddress;
        private string versionContent;
        private Uri downloadUri;
        private Uri releaseNotesUri;
        /// <summary>
        /// ThemeColor is a dependency property, so the XAML can bind to it. Both constructors set
        /// it to White.
        /// </summary>
        public static readonly DependencyProperty ThemeColorProperty =
            DependencyProperty.Register("ThemeColor", typeof (ThemeColor), typeof (InfoDialog));

        public ThemeColor ThemeColor
        {
            get { return (ThemeColor)GetValue(ThemeColorProperty); }
            set { SetValue(ThemeColorProperty, value); }
        }

        public InfoDialog(EvnolioSDK sdk)
        {
            InitializeComponent();
            this.sdk = sdk;
            ThemeColor = ThemeColor.White;

            Title = Properties.Resources.UpdateDialogTitle;
            // In update mode the update buttons and text are shown and the about parts are hidden.
            UpdateButtons.Visibility = Visibility.Visible;
            UpdateText.Visibility = Visibility.Visible;

            AboutButtons.Visibility = Visibility.Hidden;
            AboutText.Visibility = Visibility.Hidden;

            // Only this constructor sets these URIs. DownloadBtnClick and ReleaseNotesClick read
            // them.
            downloadUri = sdk.GetDownloadUri();
            releaseNotesUri = sdk.GetReleaseNotesUri();
            hyperLinkDownload.NavigateUri = sdk.GetDownloadUri();
            hyperLinkDownload.RequestNavigate += HyperLink_RequestNavigate;
        }

        public InfoDialog(EvnolioSDK sdk, string pluginName, string pluginVersion)
        {
            InitializeComponent();
            this.sdk = sdk;
            ThemeColor = ThemeColor.White;

            // The same link is used for the hyperlink target, for its visible text, and for the
            // first line of the copied text.
            var link = "https://vendor.example";
            // For pluginName "X" and pluginVersion "2.1" the first line is "Evnolio.X.Plugin:\tv2.1".
            // The lines are split by CRLF and tab-aligned.
            var version = $"Evnolio.{pluginName}.Plugin:\tv{pluginVersion}\r\nEvnolio.SDK:\tv{typeof (EvnolioSDK).Assembly.GetName().Version}";

            urlAddress = link;
            versionContent = version;

            hyperLink.NavigateUri = new Uri(link);
            hyperLinkText.Text = link;
            NamePlugin.Text = "Evnolio." + pluginName + ".Plugin:";
            VersionPlugin.Text = "v" + pluginVersion;
            VersionSDK.Text = "v" + typeof (EvnolioSDK).Assembly.GetName().Version;
            hyperLink.RequestNavigate += HyperLink_RequestNavigate;
        }

        internal void SetOwner(IntPtr ownerWindowHandle)
        {
            // Sets a native window handle as the owner of this WPF window. The helper object is
            // not kept; setting Owner is what matters.
            new WindowInteropHelper(this) {Owner = ownerWindowHandle};
        }

        private void HyperLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled keeps WPF from also trying to navigate the hyperlink
            // itself.
            e.Handled = true;
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the link and the two version lines, separated by CRLF. The result is three
            // lines in total.
            Clipboard.SetText($"{urlAddress}\r\n{versionContent}", TextDataFormat.Text);
        }

        private void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            Process.Start("https://vendor.example/downloads");
            e.Handled = true;
        }

        private void BtnDiagnostics_Click(object sender, RoutedEventArgs e)
        {
            new DiagnosticView(sdk).ShowDialog();
        }

        private void ReleaseNotesClick(object sender, RoutedEventArgs e)
        {
            Process.Start(releaseNotesUri.ToString());
        }

        private void DownloadBtnClick(object sender, RoutedEventArgs e)
        {
            // Opens the download address and then closes the dialog.
            Process.Start(downloadUri.ToString());
            Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DialogInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the user move the frameless window by pressing the left button
            // anywhere on it.
            DragMove();
        }
    }
}
