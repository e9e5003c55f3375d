/*
 * Asks whether closing the main window should minimize or quit. It puts the answer in public
 * fields that MainWindow.Window_Closing reads after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using Common;
namespace EmailChecker.Windows {
	/// <summary>
	/// Interaction logic for CloseWindow.xaml
	/// </summary>
	public partial class CloseWindow : Window {
		/// <summary>
		/// ok stays false if the dialog closes without a button press, which the caller treats as a
		/// cancelled close.
		/// </summary>
		public bool ok;
		public bool minimize;
		public bool quit;
		public bool dontask;

		public CloseWindow() {
			this.InitializeComponent();
			Icon = Statics.mainWin.Icon;
			Title = Texts.Get("close_title");
			minB.Content = Texts.Get("close_minimize");
			quitB.Content = Texts.Get("close_quit");
			askCB.Content = Texts.Get("close_dontask");
		}

		private void minB_Click(object sender, RoutedEventArgs e) {
			ok = true;
			this.minimize = true;
			// dontask records the checkbox together with either choice.
			dontask = askCB.IsChecked.Value;
			this.Close();
		}

		private void quitB_Click(object sender, RoutedEventArgs e) {
			ok = true;
			this.quit = true;
			dontask = askCB.IsChecked.Value;
			this.Close();
		}
	}
}
