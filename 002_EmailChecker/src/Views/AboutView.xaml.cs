/*
 * Fills the about panel's labels with localized texts and the current version. Web links open with
 * the system's default handler, and the sources link opens a modal window owned by the main
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Diagnostics;
using Common;

namespace EmailChecker.Views {
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl {
        public AboutView() {
            InitializeComponent();

            verL.Text = Texts.Get("about_version");
            verTB.Text = Common.Version.CurrentVersion;
            authorL.Text = Texts.Get("about_author");
            webL.Text = Texts.Get("about_webpage");
            srcTB.Text = Texts.Get("about_sources");
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // Starts the link's absolute URI as a shell process.
            Process.Start((sender as Hyperlink).NavigateUri.AbsoluteUri);
        }

        private void HyperlinkSrc_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            EmailChecker.Windows.UsedSourcesWindow usw = new EmailChecker.Windows.UsedSourcesWindow();
            // Owner ties the dialog to Statics.mainWin, and ShowDialog blocks until it closes.
            usw.Owner = Statics.mainWin;
            usw.ShowDialog();
            usw = null;
        }
    }
}
