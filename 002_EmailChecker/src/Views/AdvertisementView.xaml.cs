/*
 * Shows an advertisement image that opens its link when clicked, along with localized texts and an
 * info link whose target depends on Statics.languageMode. Init sets both the image and the click
 * target, and it must run before the image is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Diagnostics;
using Common;

namespace EmailChecker.Views {
    /// <summary>
    /// Interaction logic for AdvertisementView.xaml
    /// </summary>
    public partial class AdvertisementView : UserControl {
        private string imageLink;
        private string clickLink;
        public AdvertisementView() {
            InitializeComponent();

            text1.Text = Texts.Get("adver_text");
            text2.Text = Texts.Get("adver_text2");
            // Language mode "hu" picks one page; any other mode picks the other.
            text2HL.NavigateUri = new Uri((Statics.languageMode == "hu") ? "http://mailwatch.example/reklam/hirdetesek.php" : "http://mailwatch.example/reklam/hirdetesek_en.php");
        }

        /// <summary>
        /// imageLink must be an absolute URI string, because new Uri(string) throws
        /// UriFormatException for a relative one.
        /// </summary>
        public void Init(string imageLink, string clickLink) {
            this.imageLink = imageLink;
            this.clickLink = clickLink;
            BitmapImage bi = new BitmapImage();

            // UriSource can only be set between BeginInit and EndInit; EndInit starts loading the
            // image.
            bi.BeginInit();
            bi.UriSource = new Uri(imageLink);
            bi.EndInit();

            img.Source = bi;
        }

        private void img_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // clickLink is passed to the shell unchanged.
            Process.Start(this.clickLink);
        }

        private void text2HL_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            Process.Start(text2HL.NavigateUri.AbsoluteUri);
        }
    }
}
