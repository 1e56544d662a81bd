/*
 * Shows an about window with a clickable link and a two-line version text naming the plugin
 * version and the SDK assembly version. Clicking the link opens it through the operating system,
 * and the copy button puts the link and the version text on the clipboard. The constructor stores
 * both strings in fields so that the copy handler can rebuild the text later.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Evnolio.SDK.ConnectionManager.UI
{
    public partial class About
    {
        private string urlAddress;
        private string versionContent;

        public About(string pluginName, string pluginVersion)
        {
            InitializeComponent();

            var url = "https://product.example";
            // The SDK version comes from the assembly that defines IEvnolioSDK, so it reports that
            // library's build rather than the plugin's.
            var version = string.Format("Evnolio.{0}.Plugin:\tv{1}\r\nEvnolio.SDK:\tv{2}",
                                        pluginName,
                                        pluginVersion,
                                        typeof (IEvnolioSDK).Assembly.GetName().Version);

            urlAddress = url;
            versionContent = version;

            hyperLink.NavigateUri = new Uri(url);
            hyperLinkText.Text = url;
            lbContent.Content = version;

            hyperLink.RequestNavigate += hyperLink_RequestNavigate;
        }

        private void hyperLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled stops it from routing any further once the process has
            // been started.
            e.Handled = true;
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(string.Format("{0}\r\n{1}", this.urlAddress, this.versionContent), TextDataFormat.Text);
        }
    }
}
