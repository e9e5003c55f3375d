using System;
using System.Windows;
using System.Windows.Controls;

namespace EmailChecker.Windows
{
    /// <summary>
    /// Interaction logic for HtmlViewer.xaml
    /// </summary>
    public partial class HtmlViewer : Window
    {
        public HtmlViewer()
        {
            InitializeComponent();
        }

        public void SetText(string text)
        {
            this.viewer.NavigateToString(text);
            this.Icon = Statics.mainWin.Icon;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
            
            this.viewer.NavigateToString(" ");

            Win32.MinimizeRelease();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                this.viewer.Focus();
            }
            catch
            {
            }
        }
    }
}
