using System;
using System.Windows;
using System.Windows.Navigation;

namespace EmailChecker.Windows
{
    /// <summary>
    /// Interaction logic for UsedSourcesWindow.xaml
    /// </summary>
    public partial class UsedSourcesWindow : Window
    {
        public UsedSourcesWindow()
        {
            InitializeComponent();

            this.Icon = Statics.mainWin.Icon;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
