/*
 * Prompts for the password and sets ok only when the presenter's PasswordOK accepts it.
 * MainWindow.CheckPassword reads ok after ShowDialog. A wrong entry clears the box and keeps the
 * dialog open, and the exit button ends the program through the presenter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EmailChecker.Presenters;
using Common;
namespace EmailChecker.Windows {
	/// <summary>
	/// Interaction logic for PasswordWindow.xaml
	/// </summary>
	public partial class PasswordWindow : Window {
		public bool ok;

		public PasswordWindow() {
			this.InitializeComponent();
			Icon = Statics.mainWin.Icon;
			Title = Texts.Get("pwd_title");
			pwdL.Text = Texts.Get("pwd_password");
			okB.Content = Texts.Get("ok");
			cancelB.Content = Texts.Get("cancel");
			exitB.Content = Texts.Get("quit");
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// Any exception from activation or focus is swallowed, so loading the dialog does not
			// fail on them.
			try {
				this.Activate();
			} catch { }
			try {
				pwdTB.Focus();
			} catch { }
		}

		private void okB_Click(object sender, RoutedEventArgs e) {
			if (Statics.app.PasswordOK(pwdTB.Password)) {
				ok = true;
				this.Close();
			} else {
				// A rejected password is cleared and focus is returned for another try.
				pwdTB.Password = "";
				try {
					pwdTB.Focus();
				} catch { }
			}
		}

		private void cancelB_Click(object sender, RoutedEventArgs e) {
			ok = false;
			this.Close();
		}

		private void pwdTB_KeyUp(object sender, KeyEventArgs e) {
			// Return in the password box acts like the OK button.
			if (e.Key == Key.Return) {
				okB_Click(okB, new RoutedEventArgs());
			}
		}

		private void exitB_Click(object sender, RoutedEventArgs e) {
			// Quits through the presenter instead of returning a result to the caller.
			Statics.app.Quit();
		}
	}
}
