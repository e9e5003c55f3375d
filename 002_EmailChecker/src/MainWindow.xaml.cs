/*
 * Runs the main window of a tray-resident mail checker: it shares the presenter, this window and
 * the email list through Statics, keeps a tray icon that switches between two bitmaps as the
 * account list reports mail, and hides the window to the tray on minimize, asking for the password
 * again before restoring when locked. Closing either minimizes or ends the process, depending on a
 * stored setting or a CloseWindow answer. A polling thread and the email list's init events decide
 * when an advertisement view replaces the email list. Callbacks from other threads reach the UI
 * through Dispatcher.BeginInvoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using EmailChecker.Presenters;
using EmailChecker.UserControls;
using EmailChecker.Models;
using EmailChecker.Windows;
using EmailChecker.Views;
using Common;

namespace EmailChecker {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		/// <summary>
		/// These delegates carry worker-thread callbacks onto the UI thread through
		/// Dispatcher.BeginInvoke.
		/// </summary>
		private delegate void ChangeIconDelegate(bool hasEmail);
		private delegate void NewVersionDelegate(string ver);
		private delegate void SetAdvertisementDelegate(Reklám reklám);
		ApplicationPresenter app = new ApplicationPresenter();
		/// <summary>
		/// isLocked is set by app_Lock or a minimized start while a password is set, and cleared in
		/// ShowWin. While it is set, minimizing hides mainGrid and restoring asks for the password.
		/// </summary>
		bool isLocked;
		Thread lastInitCheckerThread;
		System.Windows.Forms.NotifyIcon nIcon = new System.Windows.Forms.NotifyIcon();
		System.Drawing.Bitmap noEmailIcon;
		System.Drawing.Bitmap emailIcon;
		/// <summary>
		/// Holds the icon state last shown, so the icon is swapped only when the state flips.
		/// </summary>
		bool prevHasEmail;
		/// <summary>
		/// Holds the time of the last email list init or advert request. CheckLastInit requests an
		/// advert once this is more than 120 seconds old.
		/// </summary>
		DateTime lastEmailListInit = DateTime.Now;
		Reklám reklám;
		/// <summary>
		/// Set only while ShowWin toggles WindowState, so the toggle does not run
		/// Window_StateChanged again.
		/// </summary>
		bool disableStateChanged;

		public MainWindow() {
			// Shared through Statics so the password and close dialogs can reach the presenter and
			// this window.
			Statics.app = app;
			this.InitializeComponent();
			app.Lock += new ApplicationPresenter.LockEvent(app_Lock);
			Statics.mainWin = this;
			Statics.emailList = emailList;
			Title = Texts.Get("appname");
			acList.EmailCount += new AccountControllerList.EmailCountEvent(acList_EmailCount);
			acList.AccountDeleted += new AccountControllerList.AccountDeletedEvent(acList_AccountDeleted);
			// Both tray bitmaps load from pack URIs built from the running assembly's name, so the
			// images must be resources of that assembly.
			StreamResourceInfo r1 = System.Windows.Application.GetResourceStream(new System.Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/envelope_ws.png", UriKind.Absolute));
			noEmailIcon = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(r1.Stream);
			StreamResourceInfo r2 = System.Windows.Application.GetResourceStream(new System.Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Images/envelope.png", UriKind.Absolute));
			emailIcon = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(r2.Stream);
			// The tray starts in the no-mail state.
			nIcon.Icon = System.Drawing.Icon.FromHandle(noEmailIcon.GetHicon());
			nIcon.Text = Texts.Get("appname");
			nIcon.Click += new System.EventHandler(nIcon_Click);
			// A single click and a double click both restore the window.
			nIcon.DoubleClick += new System.EventHandler(nIcon_Click);
			nIcon.Visible = true;
			emailList.InitCalled += new EmailList.InitCalledEvent(emailList_InitCalled);
			// Starts the polling loop that requests an advert when the email list has not been
			// initialized for two minutes.
			lastInitCheckerThread = new Thread(new ThreadStart(CheckLastInit));
			lastInitCheckerThread.Start();
		}

		/// <summary>
		/// The account list may raise this off the UI thread. The icon swap is queued only when the
		/// mail state differs from the one last shown.
		/// </summary>
		private void acList_EmailCount(bool hasEmail) {
			if (prevHasEmail != hasEmail) {
				Dispatcher.BeginInvoke(new ChangeIconDelegate(ChangeIcon), hasEmail);
			}
		}

		private void ChangeIcon(bool hasEmail) {
			// The handle made by GetHicon is released once the new icon is shown.
			IntPtr oldHandle = nIcon.Icon.Handle;
			if (hasEmail) {
				nIcon.Icon = System.Drawing.Icon.FromHandle(emailIcon.GetHicon());
			} else {
				nIcon.Icon = System.Drawing.Icon.FromHandle(noEmailIcon.GetHicon());
			}
			Win32.DestroyIcon(oldHandle);
			prevHasEmail = hasEmail;
		}

		private void acList_AccountDeleted() {
			// Removing an account requests an advertisement again.
			Dispatcher.BeginInvoke(new Action(ShowAdvertisement));
		}

		/// <summary>
		/// Minimizing with isLocked set hides the grid, and the password is then required to
		/// restore.
		/// </summary>
		private void app_Lock() {
			isLocked = true;
			this.WindowState = WindowState.Minimized;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// The window stays hidden until the password check passes.
			this.Hide();
			string[] bparamok = Environment.GetCommandLineArgs();
			// With exit true, CheckPassword either returns true or kills the process, so the code
			// below runs only when access is granted or no password is set.
			if (CheckPassword(true, true)) {
				// With no argument, or a first argument other than "kisméretben", the window is
				// shown. With that argument it starts minimized, and locked when a password is
				// set.
				if (bparamok.Length == 1 || bparamok[1] != "kisméretben") {
					this.Show();
				} else {
					if (app.beállítások.jelszó != "") this.isLocked = true;
					this.WindowState = WindowState.Minimized;
				}
			}
			// Accounts are filled and the version check starts whether or not the window is shown.
			acList.Fill(app.beállítások);
			Common.Version ver = new Common.Version();
			ver.VersionCheckFinished += new Common.Version.VersionCheckFinishedEvent(version_VersionCheckFinished);
			ver.StartChecking();
			ShowAdvertisement();
		}

		/// <summary>
		/// The user is prompted on the UI thread only when the check succeeded and found a newer
		/// version.
		/// </summary>
		private void version_VersionCheckFinished(bool ok, bool newver, string ver) {
			if (ok) {
				if (newver) {
					Dispatcher.BeginInvoke(new NewVersionDelegate(NewVersion), ver);
				}
			}
		}

		private void NewVersion(string ver) {
			if (MessageBox.Show(Texts.Get("new_version"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
				if (Statics.languageMode == "hu") {
					// The version's dots become underscores in the file name, so "2.1" gives a
					// name ending "2_1.exe". The "hu" language mode selects a different file name.
					System.Diagnostics.Process.Start("http://downloads.example/letolt.php?fajl=JazminLevelleso" + ver.Replace(".", "_") + ".exe");
				} else {
					System.Diagnostics.Process.Start("http://downloads.example/letolt.php?fajl=JasmineEmailChecker" + ver.Replace(".", "_") + ".exe");
				}
			}
		}

		private void rk_AdvertisementDownloadFinished(Reklám reklám) {
			// A null result is stored too, so the next ShowAdvertisement downloads again.
			this.reklám = reklám;
			if (reklám != null) {
				Dispatcher.BeginInvoke(new SetAdvertisementDelegate(SetAdvertisement), reklám);
			}
		}

		private void SetAdvertisement(Reklám reklám) {
			advertView.Init(reklám.kép, reklám.útvonal);
			// Swaps the email list out for the advert view.
			emailList.Visibility = Visibility.Hidden;
			advertView.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Each email list init brings the list back over the advert and resets the two-minute
		/// timer.
		/// </summary>
		private void emailList_InitCalled() {
			if (emailList.Visibility != Visibility.Visible) {
				advertView.Visibility = Visibility.Hidden;
				emailList.Visibility = Visibility.Visible;
			}
			lastEmailListInit = DateTime.Now;
		}

		/// <summary>
		/// No password, or isLocked false, returns true without asking. exit decides whether a
		/// failed or cancelled prompt kills the process or returns false.
		/// </summary>
		private bool CheckPassword(bool exit, bool isLocked) {
			if (Statics.app.beállítások.jelszó != "") {
				if (isLocked) {
					PasswordWindow pwd = new PasswordWindow();
					pwd.ShowDialog();
					if (!pwd.ok && exit) {
						nIcon.Visible = false;
						Process.GetCurrentProcess().Kill();
					} else if (pwd.ok) {
						return true;
					}
					return false;
				}
			}
			return true;
		}

		private void nIcon_Click(object sender, EventArgs e) {
			WindowState = WindowState.Normal;
			// The state handler is called directly, because setting Normal while already Normal
			// raises no StateChanged event.
			Window_StateChanged(null, new EventArgs());
		}

		private void Window_Closed(object sender, EventArgs e) {
			// Closed fires only when Closing was not cancelled, so the process ends here.
			Quit();
		}

		public void Quit() {
			this.nIcon.Visible = false;
			acList.Dispose();
			Process.GetCurrentProcess().Kill();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// KisMéret always minimizes instead of closing, and NincsMegadva asks through
			// CloseWindow. Any other value lets the close go ahead.
			if (app.beállítások.bezárásViselkedés == Beállítások.BezárásViselkedés.KisMéret) {
				WindowState = WindowState.Minimized;
				e.Cancel = true;
			} else if (app.beállítások.bezárásViselkedés == Beállítások.BezárásViselkedés.NincsMegadva) {
				CloseWindow cw = new CloseWindow();
				cw.Owner = Statics.mainWin;
				cw.ShowDialog();
				// Closing the dialog without pressing a button leaves ok false, and the window
				// stays open.
				if (!cw.ok) {
					e.Cancel = true;
				} else {
					// When the don't-ask box is ticked, the choice is passed to SetClose.
					if (cw.dontask) {
						Statics.app.SetClose(cw.minimize, cw.quit);
					}
					if (cw.minimize) {
						this.WindowState = WindowState.Minimized;
						e.Cancel = true;
					}
				}
			}
		}

		private void Window_StateChanged(object sender, EventArgs e) {
			if (disableStateChanged) return;
			if (WindowState == WindowState.Minimized) {
				// Minimizing hides the window to the tray, and a locked window also hides its
				// content grid.
				this.ShowInTaskbar = false;
				this.Hide();
				if (isLocked) {
					this.mainGrid.Visibility = Visibility.Hidden;
				}
			} else {
				// Restoring is deferred to ShowWin through the dispatcher.
				this.Dispatcher.BeginInvoke(new Action(ShowWin));
			}
		}

		private void ShowWin() {
			// The password is asked for only when locked. On failure the window is minimized
			// again, which hides it.
			if (CheckPassword(false, isLocked)) {
				this.ShowInTaskbar = true;
				this.mainGrid.Visibility = Visibility.Visible;
				isLocked = false;
				this.Show();
				// The handler is disabled while the state goes from Minimized to Normal, so the
				// toggle does not trigger ShowWin again.
				disableStateChanged = true;
				WindowState = WindowState.Minimized;
				WindowState = WindowState.Normal;
				disableStateChanged = false;
				this.Activate();
			} else {
				WindowState = WindowState.Minimized;
			}
		}

		/// <summary>
		/// Polls every 5 seconds. For example, with no init for 125 s, an advert is requested;
		/// ShowAdvertisement resets the timestamp, so the next request waits another 120 s.
		/// </summary>
		private void CheckLastInit() {
			while (true) {
				if (DateTime.Now.Subtract(lastEmailListInit).TotalSeconds > 120) {
					Dispatcher.BeginInvoke(new Action(ShowAdvertisement));
				}
				Thread.Sleep(5000);
			}
		}

		private void ShowAdvertisement() {
			lastEmailListInit = DateTime.Now;
			if (reklám == null || reklám.kép.StartsWith("file://") || DateTime.Now.Subtract(reklám.dátum).TotalDays > 1) {
				Reklámkezelő rk = new Reklámkezelő();
				rk.AdvertisementDownloadFinished += new Reklámkezelő.AdvertisementDownloadFinishedEvent(rk_AdvertisementDownloadFinished);
				rk.StartDownload();
			} else {
				rk_AdvertisementDownloadFinished(reklám);
			}
		}
	}
}
