/*
 * Shows one AccountController per IMAP and POP3 entry of a Beállítások object inside mainGrid.
 * Fill rebuilds the list and reuses any existing controller whose data equals an entry. A Windows
 * Forms timer checks every five seconds whether any controller's MailList is non-empty and reports
 * the result through EmailCount. About once a minute the timer also calls Win32.MinimizeRelease.
 * Dragging a controller onto another one asks the settings to reorder them, saves the config and
 * refills the list, while the toolbar images open modal dialogs tracked in confWin.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EmailChecker.Models;
using EmailChecker.Views;
using Common;

namespace EmailChecker.UserControls
{
	/// <summary>
	/// Interaction logic for AccountControllerList.xaml
	/// </summary>
	public partial class AccountControllerList : UserControl
	{
		public delegate void AccountDeletedEvent();
		public delegate void EmailCountEvent(bool hasEmail);

		/// <summary>
		/// Raised after every timer check; the argument is true when at least one controller holds
		/// mail.
		/// </summary>
		public event EmailCountEvent EmailCount;
		/// <summary>
		/// Raised after a controller has removed itself through its Deleted event.
		/// </summary>
		public event AccountDeletedEvent AccountDeleted;


		/// <summary>
		/// A Windows Forms timer raises Tick through the message loop of the thread that started
		/// it, here the constructor's thread, so the handler can reach mainGrid directly.
		/// </summary>
		System.Windows.Forms.Timer countTimer = new System.Windows.Forms.Timer();
		EmailChecker.Models.Beállítások b;
		/// <summary>
		/// Guards the walks over mainGrid.Children in Fill and in the timer tick.
		/// </summary>
		object lockObj = new object();
		/// <summary>
		/// Time of the last MinimizeRelease call; starting at construction delays the first release
		/// by at least 60 seconds.
		/// </summary>
		DateTime lastGC = DateTime.Now;


		// ---> window events
		#region window events


		public AccountControllerList()
		{
			InitializeComponent();

			addBImg.ToolTip = Texts.Get("acontrollerlist_add");
			add2BImg.ToolTip = Texts.Get("acontrollerlist_add2");
			lockBImg.ToolTip = Texts.Get("acontrollerlist_lock");
			configBImg.ToolTip = Texts.Get("acontrollerlist_config");
			aboutBImg.ToolTip = Texts.Get("acontrollerlist_about");

			// The lock button is usable only while jelszó is non-empty; configBImg repeats this
			// check after its dialog closes.
			if (Statics.app.beállítások.jelszó != "")
			{
				lockBImg.IsEnabled = true;
			}
			else
			{
				lockBImg.IsEnabled = false;
			}

			countTimer.Interval = 5000;
			countTimer.Tick += new System.EventHandler(countTimer_Tick);
			countTimer.Start();
		}


		#endregion


		// ---> public methods
		#region public methods


		public void Fill(EmailChecker.Models.Beállítások b)
		{
			this.b = b;

			lock (lockObj)
			{
				// Keeps the current controllers so that one matching a settings entry is reused
				// with its state instead of being rebuilt.
				List <AccountController> acs = new List<AccountController>();
				foreach (UIElement elem in mainGrid.Children)
				{
					if (elem is AccountController)
					{
						acs.Add(elem as AccountController);
					}
				}

				// Clearing and re-adding makes the display order follow the settings: all
				// IMAPAdatok first, then all POP3Adatok.
				mainGrid.Children.Clear();


				foreach (EmailChecker.Models.Beállítások.IMAPAdat data in b.IMAPAdatok)
				{
					// létrehozás vagy a tartalommal felülírás
					int idx = -1;
					for (int i = 0; i < acs.Count; i++)
					{
						// The first Equals match wins, and RemoveAt below keeps each old
						// controller from being reused twice. For example, with acs holding A and
						// B and an entry equal to B, idx is 1, B is re-added, and acs is left with
						// A only.
						if (acs[i].data.Equals(data))
						{
							idx = i;
							break;
						}
					}

					AccountController ac = null;
					if (idx == -1)
					{
						// Handlers are hooked only on new controllers because reused ones already
						// carry them, and hooking again would make every event fire twice.
						ac = new AccountController();
						ac.Deleted += new AccountController.DeletedEvent(ac_Deleted);
						ac.MouseLeftButtonDown += new MouseButtonEventHandler(ac_MouseLeftButtonDown);
						ac.MouseMove += new MouseEventHandler(ac_MouseMove);
						ac.DragEnter += new DragEventHandler(ac_DragEnter);
						ac.Drop += new DragEventHandler(ac_Drop);

						ac.AllowDrop = true;
					}
					else
					{
						ac = acs[idx];
						acs.RemoveAt(idx);
					}

					// The second argument is true only for a controller that was just created.
					ac.Init(data, idx == -1);
					ac.HorizontalAlignment = HorizontalAlignment.Stretch;
					ac.Margin = new Thickness(0, 5, 0, 0);

					mainGrid.Children.Add(ac);
				}


				// Same reuse-or-create step as above, applied to the POP3 entries.
				foreach (EmailChecker.Models.Beállítások.POP3Adat data in b.POP3Adatok)
				{
					// létrehozás vagy a tartalommal felülírás
					int idx = -1;
					for (int i = 0; i < acs.Count; i++)
					{
						if (acs[i].data.Equals(data))
						{
							idx = i;
							break;
						}
					}

					AccountController ac = null;
					if (idx == -1)
					{
						ac = new AccountController();
						ac.Deleted += new AccountController.DeletedEvent(ac_Deleted);
						ac.MouseLeftButtonDown += new MouseButtonEventHandler(ac_MouseLeftButtonDown);
						ac.MouseMove += new MouseEventHandler(ac_MouseMove);
						ac.DragEnter += new DragEventHandler(ac_DragEnter);
						ac.Drop += new DragEventHandler(ac_Drop);

						ac.AllowDrop = true;
					}
					else
					{
						ac = acs[idx];
						acs.RemoveAt(idx);
					}

					ac.Init(data, idx == -1);
					ac.HorizontalAlignment = HorizontalAlignment.Stretch;
					ac.Margin = new Thickness(0, 5, 0, 0);

					mainGrid.Children.Add(ac);
				}


				// Whatever is still in acs matched no entry in either list, so it is disposed.
				for (int i = 0; i < acs.Count; i++)
				{
					acs[i].Dispose();
				}

				mainGrid.InvalidateVisual();
			}
		}


		#endregion


		// ---> private methods
		#region private methods


		private void countTimer_Tick(object sender, EventArgs e)
		{
			// Stopping the timer while the tick runs keeps the next tick from starting before this
			// one finishes; the timer is restarted at the end.
			this.countTimer.Stop();

			Logger.Log("AccountControllerList - count timer check");

			bool hasMail = false;

			lock (lockObj)
			{
				foreach (UIElement elem in mainGrid.Children)
				{
					// The loop stops at the first controller with mail, so one is enough to report
					// true.
					if (elem is AccountController && (elem as AccountController).MailList.Count > 0)
					{
						hasMail = true;
						break;
					}
				}					
			}

			Logger.Log("AccountControllerList - count timer before call");
			if (EmailCount != null) EmailCount(hasMail);
			Logger.Log("AccountControllerList - count timer after call");


			// néha felszabadítja a WS-t
			if (DateTime.Now.Subtract(lastGC).TotalSeconds >= 60)
			{
				Win32.MinimizeRelease();
				lastGC = DateTime.Now;
			}

			this.countTimer.Start();
		}


		#endregion

		#region drag drop beállítások


		Point dragStartPoint;
		private void ac_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The press position is stored so that MouseMove can measure how far the pointer has
			// moved since then.
			dragStartPoint = e.GetPosition(null);
		}

		private void ac_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Point mousePos = e.GetPosition(null);
			Vector diff = dragStartPoint - mousePos;

			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// A drag starts only while the left button is held and the pointer has moved past
				// the system minimum drag distance on either axis.
				if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
					Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					AccountController ac = sender as AccountController;
					// The custom "myFormat" entry carries the dragged controller object itself,
					// which DragEnter and Drop read back.
					DataObject dragData = new DataObject("myFormat", ac);
					DragDrop.DoDragDrop(ac, dragData, DragDropEffects.Move);
				}
			}
		}

		private void ac_DragEnter(object sender, DragEventArgs e)
		{
			// Refuses data without the custom format and drops onto the source element itself.
			if (!e.Data.GetDataPresent("myFormat") ||
				sender == e.Source)
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			AccountController a1 = e.Data.GetData("myFormat") as AccountController;
			AccountController a2 = sender as AccountController;

			if (a1 == null || a2 == null)
			{
				e.Effects = DragDropEffects.None;
				return;
			}

			// IMAP fiókot nem szabad POP3 mellé dobni, és fordítva
			if (a1.data is Beállítások.IMAPAdat && a2.data is Beállítások.POP3Adat)
			{
				e.Effects = DragDropEffects.None;	// tiltás
			}

			if (a1.data is Beállítások.POP3Adat && a2.data is Beállítások.IMAPAdat)
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void ac_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("myFormat"))
			{
				AccountController a1 = e.Data.GetData("myFormat") as AccountController;
				AccountController a2 = sender as AccountController;

				// A drop onto the dragged controller itself changes nothing, so it is ignored.
				if (a1 == null || a2 == null || a1 == a2)
				{
					return;
				}

				// SorrendetMódosít returns whether the order changed. Only then is the config
				// saved and the list refilled, and the refill reuses controllers by Equals, so the
				// moved accounts keep their state.
				bool változott = Statics.app.beállítások.SorrendetMódosít(a1.data, a2.data);

				if (változott)
				{
					// konfigurációs fájl mentése
					Statics.app.SaveConfig();

					// fellista frissítése
					Fill(Statics.app.beállítások);
				}
			}
		}


		#endregion

		// --->
		#region delete


		public void Dispose()
		{
			// The timer is disposed first, so no further ticks walk the controllers while they are
			// being disposed.
			countTimer.Dispose();
			foreach (UIElement elem in mainGrid.Children)
			{
				if (elem is AccountController)
				{
					(elem as AccountController).Dispose();
				}
			}

			mainGrid.Children.Clear();
		}

		private void ac_Deleted(AccountController ac)
		{
			foreach (UIElement elem in mainGrid.Children)
			{
				if (elem is AccountController && elem == ac)
				{
					// The loop breaks right after Remove because changing Children during the
					// foreach would invalidate its enumerator.
					mainGrid.Children.Remove(elem);
					(elem as AccountController).Dispose();
					break;
				}
			}

			if (AccountDeleted != null) AccountDeleted();
		}


		#endregion

		
		// ---> gombok
		#region buttonok (űrlap)


		Window confWin;
		private void addBImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Starts from a blank account. This same object is added to the settings afterwards,
			// but only if the dialog reports saved.
			EmailChecker.Models.Beállítások.IMAPAdat data = new EmailChecker.Models.Beállítások.IMAPAdat("", true, -1, true, "", "", "", false, 
				0, 180);
			ImapConfigView cv = new ImapConfigView();
			cv.Closed += new ImapConfigView.ClosedEvent(cv_Closed);
			confWin = Common.Controls.CreateWindow(cv, Statics.mainWin, Texts.Get("acontrollerlist_imap_config"));
			confWin.Closed += new EventHandler(confWin_Closed);
			cv.Init(data, true);
			// ShowDialog blocks until the window closes; confWin_Closed has already cleared
			// confWin by then.
			confWin.ShowDialog();
			confWin = null;

			if (cv.saved)
			{
				// mentés
				Mouse.OverrideCursor = Cursors.Wait;

				Statics.app.beállítások.IMAPAdatok.Add(data);
				Statics.app.SaveConfig();

				// tartalom hozzáadás
				AccountController ac = new AccountController();
				ac.Deleted += new AccountController.DeletedEvent(ac_Deleted);
				ac.MouseLeftButtonDown += new MouseButtonEventHandler(ac_MouseLeftButtonDown);
				ac.MouseMove += new MouseEventHandler(ac_MouseMove);
				ac.DragEnter += new DragEventHandler(ac_DragEnter);
				ac.Drop += new DragEventHandler(ac_Drop);
				ac.AllowDrop = true;
				ac.Init(data, true);
				ac.HorizontalAlignment = HorizontalAlignment.Stretch;
				ac.Margin = new Thickness(0, 5, 0, 0);
				mainGrid.Children.Add(ac);

				Mouse.OverrideCursor = null;
			}

			cv = null;
		}

		private void add2BImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The POP3 counterpart of the IMAP add: a blank entry that is stored only if the
			// dialog reports saved.
			EmailChecker.Models.Beállítások.POP3Adat data = new EmailChecker.Models.Beállítások.POP3Adat("", true, 
				3, "", "", "", false, 0, 180
			);
			POP3ConfigView cv = new POP3ConfigView();
			cv.Closed += new POP3ConfigView.ClosedEvent(cv_Closed);
			confWin = Common.Controls.CreateWindow(cv, Statics.mainWin, Texts.Get("acontrollerlist_pop3_config"));
			confWin.Closed += new EventHandler(confWin_Closed);
			cv.Init(data, true);
			confWin.ShowDialog();
			confWin = null;

			if (cv.saved)
			{
				// mentés
				Mouse.OverrideCursor = Cursors.Wait;

				Statics.app.beállítások.POP3Adatok.Add(data);
				Statics.app.SaveConfig();

				// tartalom hozzáadás
				AccountController ac = new AccountController();
				ac.Deleted += new AccountController.DeletedEvent(ac_Deleted);
				ac.MouseLeftButtonDown += new MouseButtonEventHandler(ac_MouseLeftButtonDown);
				ac.MouseMove += new MouseEventHandler(ac_MouseMove);
				ac.DragEnter += new DragEventHandler(ac_DragEnter);
				ac.Drop += new DragEventHandler(ac_Drop);
				ac.AllowDrop = true;
				ac.Init(data, true);
				ac.HorizontalAlignment = HorizontalAlignment.Stretch;
				ac.Margin = new Thickness(0, 5, 0, 0);
				mainGrid.Children.Add(ac);

				Mouse.OverrideCursor = null;
			}

			cv = null;
		}

		/// <summary>
		/// The view's own Closed event closes the host window, which then runs confWin_Closed.
		/// </summary>
		private void cv_Closed(object sender)
		{
			confWin.Close();
		}

		private void confv_Closed()
		{
			confWin.Close();
		}

		private void confWin_Closed(object sender, EventArgs e)
		{
			// Detaches the view from the window before dropping the window reference.
			confWin.Content = null;
			confWin = null;
		}

		private void configBImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ConfigView cv = new ConfigView();
			cv.Closed += new ConfigView.ClosedEvent(confv_Closed);
			confWin = Common.Controls.CreateWindow(cv, Statics.mainWin, Texts.Get("acontrollerlist_config"));
			confWin.Closed += new EventHandler(confWin_Closed);
			cv.Init(Statics.app);
			confWin.ShowDialog();
			cv = null;

			// The config dialog may have changed jelszó, so the lock button state is evaluated
			// again.
			if (Statics.app.beállítások.jelszó != "")
			{
				lockBImg.IsEnabled = true;
			}
			else
			{
				lockBImg.IsEnabled = false;
			}
		}

		private void aboutBImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			confWin = Common.Controls.CreateWindow(new AboutView(), Statics.mainWin, Texts.Get("acontrollerlist_about"));
			confWin.Closed += new EventHandler(confWin_Closed);
			confWin.ShowDialog();
		}

		private void lockBImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The lock itself is left to the application through LockRequired.
			Statics.app.LockRequired();
		}


		#endregion
	}
}
