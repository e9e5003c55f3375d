/*
 * A WPF control that stands for one mail account: it polls the server on a timer, shows the
 * account address and message count, and offers edit, refresh or cancel, and view buttons. Every
 * server action (listing, deleting, reading a body, marking seen) runs on a fresh AccountChecker
 * built by InitAc. Its callbacks log errors under a lock and hand off to the Dispatcher, where the
 * matching Proc or Finished method restores the buttons, clears the busy flag and raises this
 * control's own event. The poll timer stays off while an action runs, and a 10-second watchdog
 * aborts actions that go silent. Init must follow construction, because every other method reads
 * the account settings it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using EmailChecker.Models;
using Common;

namespace EmailChecker.UserControls
{
    /// <summary>
    /// Interaction logic for AccountController.xaml
    /// </summary>
    public partial class AccountController : UserControl
    {
        /// <summary>
        /// The account settings read by every operation; intervalSec is a copy of its poll interval
        /// in seconds, taken in Init.
        /// </summary>
        public Beállítások.HitelesítőAdat data; private int intervalSec;
        List<ErrorStruct> errorList = new List<ErrorStruct>();
        /// <summary>
        /// Returns a snapshot copied under lockObjErr, so callers can enumerate it while checker
        /// callbacks keep adding errors.
        /// </summary>
        public List<ErrorStruct> ErrorList { get { List<ErrorStruct> retVal = null; lock (lockObjErr) { retVal = new List<ErrorStruct>(errorList); } return retVal; } }

        /// <summary>
        /// t is the poll timer, which is set to null by Dispose, hence the null checks elsewhere.
        /// lockObj guards mailList and lockObjErr guards errorList.
        /// </summary>
        System.Timers.Timer t = new System.Timers.Timer(); AccountChecker ac; object lockObj = new object(); object lockObjErr = new object();
        /// <summary>
        /// started holds the start time of the running checker operation. DateTime.MinValue means
        /// nothing is running, and the watchdog skips that case.
        /// </summary>
        System.Timers.Timer timeoutTimer = new System.Timers.Timer(); DateTime started = DateTime.MinValue; bool isDisposed;

        public delegate void DeletedEvent(AccountController ac);
        public event DeletedEvent Deleted;
        public delegate void EmailDeletedEvent(AccountController ac, Exception exc);
        public event EmailDeletedEvent EmailDeleted;
        /// <summary>
        /// smd and exc are both null when a body read was aborted rather than completed.
        /// </summary>
        public delegate void BodyDownloadedEvent(AccountController ac, SimpleMailData smd, Exception exc);
        public event BodyDownloadedEvent BodyDownloaded;
        public delegate void DownloadStartedEvent(AccountController ac);
        public event DownloadStartedEvent DownloadStarted;
        public delegate void DownloadEndedEvent(AccountController ac, List<SimpleMailData> mailList, DateTime lastReceive);
        public event DownloadEndedEvent DownloadEnded;
        public delegate void SeenEvent(AccountController ac, Exception exc);
        public event SeenEvent Seen;
        /// <summary>
        /// Each flag marks one checker operation in progress. Start methods set them and the Proc
        /// methods and AbortAC clear them.
        /// </summary>
        bool inDownload, inDelete, inGetBody, inSeen;

        /// <summary>
        /// Returns a copy taken under lockObj, because ac_Finished replaces the list's contents
        /// from the checker's callback.
        /// </summary>
        public List<SimpleMailData> MailList { get { List<SimpleMailData> retVal = null; lock (lockObj) { retVal = new List<SimpleMailData>(mailList); } return retVal; } }
        List<SimpleMailData> mailList = new List<SimpleMailData>();
        /// <summary>
        /// Moves forward only when a listing succeeds, so a failed poll keeps the previous time.
        /// </summary>
        DateTime lastSuccessfulReceive = DateTime.MinValue;

        /// <summary>
        /// Kept only while the config dialog is open, so cv_Closed can close it.
        /// </summary>
        System.Windows.Window confWin;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AccountController()
        {
            this.InitializeComponent();

            // Polling stays off until a download finishes and Finished enables it.
            this.t.Enabled = false;
            this.t.Elapsed += new System.Timers.ElapsedEventHandler(t_Elapsed);

            // A watchdog that ticks every 10 seconds. Each tick disables it, and it is enabled
            // again until the controller is disposed.
            this.timeoutTimer.Interval = 10000;
            this.timeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(timeoutTimer_Elapsed);
            this.timeoutTimer.Enabled = true;

            this.editBImg.ToolTip = Texts.Get("acontroller_edit");
            this.refreshBImg.ToolTip = Texts.Get("acontroller_refresh");
            this.watchBImg.ToolTip = Texts.Get("acontroller_watch");

            this.nameTB.Text = ""; this.numberTB.Text = Texts.Get("acontroller_number") + ": -";
        }

        /// <summary>
        /// Inicializálja az accountController-t.
        /// </summary>
        /// <param name="data">Paraméterek.</param>
        public void Init(Beállítások.HitelesítőAdat data, bool startReceive)
        {
            // Only the interval is copied. Other settings are read from data each time a checker
            // is created.
            this.data = data; this.intervalSec = data.intervalSec;

            this.nameTB.Text = EmailCímÖsszeállítás(data.felh, data.szerver);

            // data.intervalSec is in seconds and the timer takes milliseconds, so 300 becomes
            // 300000. Set even without a receive, so a later refresh polls at this interval; a
            // running timer keeps its count.
            if (t != null && !t.Enabled) { t.Interval = this.intervalSec * 1000; }

            // A first download starts only for an active account with no operation running.
            // Otherwise the timer is left off.
            if (startReceive && t != null && data.aktív && !inDownload && !inDelete && !inGetBody && !inSeen)
            {
                // Called directly instead of waiting for the timer. t_Elapsed still defers the
                // real work to the Dispatcher.
                this.t_Elapsed(this.t, null);
            }
        }

        #region Kapcsolódás a weblapon

        /// <summary>
        /// The timer fires on a pool thread, so the download is posted to the Dispatcher. Turning
        /// the timer off first prevents a second tick during a long download.
        /// </summary>
        private void t_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Logger.Log("AccountController - " + this.data.felh + " - t_Elapsed");
            if (t != null) { t.Enabled = false; }
            if (this.isDisposed) { return; }
            this.Dispatcher.BeginInvoke(new Action(this.StartDownload));
        }

        /// <summary>
        /// The refresh button stays enabled and shows the cancel image, so the user can abort the
        /// download through refreshBImg_MouseLeftButtonUp.
        /// </summary>
        private void StartDownload()
        {
            Logger.Log("AccountController - " + this.data.felh + " - StartDownload start");
            if (DownloadStarted != null) { this.DownloadStarted(this); }
            Logger.Log("AccountController - " + this.data.felh + " - StartDownload DownloadStarted end");

            this.editBImg.IsEnabled = false;
            this.editBImg.Source = (BitmapImage)this.Resources["editGImg"];
            this.refreshBImg.Source = (BitmapImage)this.Resources["cancelImg"];
            this.refreshBImg.ToolTip = Texts.Get("acontroller_cancelrefresh");
            this.watchBImg.IsEnabled = false;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchGImg"];

            this.InitAc();

            // InitAc returns without creating a checker once disposed, so ac would be null here.
            if (this.isDisposed) { return; }
            this.ac.StartDownload();
            Logger.Log("AccountController - " + this.data.felh + " - StartDownload ac.StartDownload");

            // started and inDownload are set only after the checker has begun, and the watchdog
            // measures from this moment.
            this.started = DateTime.Now;
            this.inDownload = true;
        }

        /// <summary>
        /// Any running operation is aborted first, so at most one checker is live. The IMAP flag
        /// comes from the runtime type of data.
        /// </summary>
        private void InitAc()
        {
            Logger.Log("AccountController - " + this.data.felh + " - InitAc start");
            this.AbortAC();
            if (this.isDisposed) { return; }
            this.ac = new AccountChecker(this.data.szerver, this.data.port, this.data.felh, this.data.jelszó, this.data.ssl, this.data is Beállítások.IMAPAdat, this.data.frissebbÓra);
            this.ac.Finished += new AccountChecker.FinishedEvent(ac_Finished);
            this.ac.BodyDownloaded += new AccountChecker.BodyDownloadedEvent(ac_BodyDownloaded);
            this.ac.Deleted += new AccountChecker.DeletedEvent(ac_Deleted);
            this.ac.Seen += new AccountChecker.SeenEvent(ac_Seen);
            Logger.Log("AccountController - " + this.data.felh + " - InitAc end");
        }

        /// <summary>
        /// Aborts all four checker operations. For an interrupted body read, delete or seen, it
        /// raises the matching event with null data so listeners learn the action ended. An aborted
        /// download raises no DownloadEnded. Callers that need it call Finished afterwards.
        /// </summary>
        private void AbortAC()
        {
            Logger.Log("AccountController - " + this.data.felh + " - AbortAC start");

            this.started = DateTime.MinValue;
            if (t != null) { this.t.Enabled = false; }
            if (this.ac != null)
            {
                this.ac.AbortDelete(); this.ac.AbortDownload(); this.ac.AbortGetBody(); this.ac.AbortSeen(); this.ac = null;
                if (this.inGetBody && this.BodyDownloaded != null) { this.BodyDownloaded(this, null, null); }
                if (this.inDelete && this.EmailDeleted != null) { this.EmailDeleted(this, null); }
                if (this.inSeen && this.Seen != null) { this.Seen(this, null); }
            }
            inDownload = false; inDelete = false; inGetBody = false; inSeen = false;

            Logger.Log("AccountController - " + this.data.felh + " - AbortAC end");
        }

        /// <summary>
        /// isDisposed is set first, so InitAc, t_Elapsed and ac_Finished stop at once. The watchdog
        /// does not re-enable itself after its next tick.
        /// </summary>
        public void Dispose()
        {
            Logger.Log("AccountController - " + this.data.felh + " - Dispose start");
            this.isDisposed = true;

            this.AbortAC();
            if (t != null) { this.t.Dispose(); this.t = null; }

            Logger.Log("AccountController - " + this.data.felh + " - Dispose end");
        }

        /// <summary>
        /// okList is not used. The error is recorded here under the lock, and the UI work is posted
        /// to the Dispatcher.
        /// </summary>
        private void ac_Deleted(AccountChecker ac, List<bool> okList, Exception exc)
        {
            if (exc != null) { lock (lockObjErr) { this.errorList.Add(new ErrorStruct(DateTime.Now, exc.Message, ErrorStruct.ErrorType.delete)); } }
            this.Dispatcher.BeginInvoke(new DeletedProcDelegate(this.DeletedProc), new object[] { exc });
        }
        private delegate void DeletedProcDelegate(Exception exc);
        /// <summary>
        /// Restores the buttons, then starts a new download through t_Elapsed, so the list reflects
        /// the deletion.
        /// </summary>
        private void DeletedProc(Exception exc)
        {
            this.started = DateTime.MinValue;
            this.editBImg.IsEnabled = true;
            this.editBImg.Source = (BitmapImage)this.Resources["editImg"];
            this.refreshBImg.IsEnabled = true;
            this.refreshBImg.Source = (BitmapImage)this.Resources["refreshImg"];
            this.watchBImg.IsEnabled = true;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchImg"];
            this.inDelete = false;
            if (this.EmailDeleted != null) { this.EmailDeleted(this, exc); }
            this.t_Elapsed(this.t, null);
        }

        private void ac_BodyDownloaded(AccountChecker ac, SimpleMailData smd, Exception exc)
        {
            if (exc != null) { lock (lockObjErr) { this.errorList.Add(new ErrorStruct(DateTime.Now, exc.Message, ErrorStruct.ErrorType.download)); } }
            this.Dispatcher.BeginInvoke(new BodyGotProcDelegate(this.BodyGotProc), new object[] { smd, exc });
        }
        private delegate void BodyGotProcDelegate(SimpleMailData smd, Exception exc);
        /// <summary>
        /// Unlike delete and seen, no new download starts here. The poll timer is simply switched
        /// back on.
        /// </summary>
        private void BodyGotProc(SimpleMailData smd, Exception exc)
        {
            this.started = DateTime.MinValue;
            this.editBImg.IsEnabled = true;
            this.editBImg.Source = (BitmapImage)this.Resources["editImg"];
            this.refreshBImg.IsEnabled = true;
            this.refreshBImg.Source = (BitmapImage)this.Resources["refreshImg"];
            this.watchBImg.IsEnabled = true;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchImg"];
            this.inGetBody = false;
            if (t != null) { this.t.Enabled = true; }
            if (this.BodyDownloaded != null) { this.BodyDownloaded(this, smd, exc); }
        }

        /// <summary>
        /// On success the stored list is replaced with the result, and a null result leaves it
        /// empty. On error the old list is kept and a list-type error is logged. Either way
        /// Finished runs on the Dispatcher.
        /// </summary>
        private void ac_Finished(AccountChecker ac, List<SimpleMailData> mailList, Exception exc)
        {
            Logger.Log("AccountController - " + this.data.felh + " - ac_Finished start");
            if (this.isDisposed) { return; }

            if (exc == null)
            {
                lock (this.lockObj)
                {
                    this.mailList.Clear();
                    if (mailList != null) { this.mailList.AddRange(mailList); }
                }
                this.lastSuccessfulReceive = DateTime.Now;
            }
            else { lock (this.lockObjErr) { this.errorList.Add(new ErrorStruct(DateTime.Now, exc.Message, ErrorStruct.ErrorType.list)); } }
            this.Dispatcher.BeginInvoke(new Action(this.Finished));

            Logger.Log("AccountController - " + this.data.felh + " - ac_Finished end");
        }

        /// <summary>
        /// Also runs after an abort with no fresh data. It then reports the previous list and the
        /// previous lastSuccessfulReceive.
        /// </summary>
        private void Finished()
        {
            Logger.Log("AccountController - " + this.data.felh + " - Finished start");
            this.started = DateTime.MinValue;
            // A count of zero is shown as "-", the same as before any download.
            this.numberTB.Text = Texts.Get("acontroller_number") + ": " + (this.mailList.Count > 0 ? mailList.Count.ToString() : "-");
            if (t != null) { this.t.Enabled = true; }
            this.editBImg.IsEnabled = true;
            this.editBImg.Source = (BitmapImage)this.Resources["editImg"];
            this.refreshBImg.Source = (BitmapImage)this.Resources["refreshImg"];
            this.refreshBImg.ToolTip = Texts.Get("acontroller_refresh");
            this.watchBImg.IsEnabled = true;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchImg"];
            this.inDownload = false;
            lock (this.lockObj)
            {
                // The list is sorted with SimpleMailDataComparer, then reversed, so it ends up in
                // the comparer's reverse order. DownloadEnded receives the live list, not a copy,
                // while lockObj is still held.
                mailList.Sort(new SimpleMailDataComparer()); mailList.Reverse();
                Logger.Log("AccountController - " + this.data.felh + " - DownloadEnded start");
                if (this.DownloadEnded != null) { this.DownloadEnded(this, mailList, this.lastSuccessfulReceive); }
                Logger.Log("AccountController - " + this.data.felh + " - DownloadEnded end");
            }
            Logger.Log("AccountController - " + this.data.felh + " - Finished end");
        }

        #endregion // Kapcsolódás a weblapon

        #region Gombok

        /// <summary>
        /// Only reachable when idle, because every operation disables this button. The dialog is
        /// modal, so the code after ShowDialog runs once it closes.
        /// </summary>
        private void editBImg_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (data is Beállítások.IMAPAdat)
            {
                Views.ImapConfigView cv = new Views.ImapConfigView(); cv.Closed += new Views.ImapConfigView.ClosedEvent(cv_Closed);
                this.confWin = Common.Controls.CreateWindow(cv, Statics.mainWin, Texts.Get("acontrollerlist_imap_config"));
                cv.Init(data as Beállítások.IMAPAdat, false);
                this.confWin.ShowDialog(); this.confWin.Content = null; this.confWin = null;
                if (cv.saved)
                {
                    // The timer is off before Init runs, so Init applies any new interval and then
                    // starts a download at once.
                    this.t.Enabled = false; this.AbortAC(); System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    Statics.app.SaveConfig();
                    System.Windows.Input.Mouse.OverrideCursor = null; this.Init(data, true);
                }
                else if (cv.deleted)
                {
                    this.t.Enabled = false; this.AbortAC(); System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // An IMAP account is removed by its settings object, while a POP3 account
                    // below is removed by its guid.
                    Statics.app.beállítások.TörölIMAP(data as Beállítások.IMAPAdat);
                    Statics.app.SaveConfig();
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    if (Deleted != null) { Deleted(this); }
                }
                cv = null;
            }
            else if (data is Beállítások.POP3Adat)
            {
                Views.POP3ConfigView cv = new Views.POP3ConfigView(); cv.Closed += new Views.POP3ConfigView.ClosedEvent(cv_Closed);
                this.confWin = Common.Controls.CreateWindow(cv, Statics.mainWin, Texts.Get("acontrollerlist_pop3_config"));
                cv.Init(data as Beállítások.POP3Adat, false);
                this.confWin.ShowDialog(); this.confWin.Content = null; this.confWin = null;
                if (cv.saved)
                {
                    this.t.Enabled = false; this.AbortAC(); System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    Statics.app.SaveConfig();
                    System.Windows.Input.Mouse.OverrideCursor = null; this.Init(data, true);
                }
                else if (cv.deleted)
                {
                    this.t.Enabled = false; this.AbortAC(); System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    Statics.app.beállítások.TörölPOP3(data.guid);
                    Statics.app.SaveConfig();
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    if (Deleted != null) { Deleted(this); }
                }
                cv = null;
            }
        }

        private void cv_Closed(object sender)
        {
            this.confWin.Close();
        }

        private void refreshBImg_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Nothing happens after Dispose, during a delete, body read or seen, or for an
            // inactive account.
            if (t == null || this.inDelete || this.inGetBody || this.inSeen || !data.aktív) { return; }
            // A running timer means the control is idle and waiting to poll, so a download starts
            // now. When the timer is off, a download is running or none was ever started. The
            // checker is then aborted, and Finished restores the buttons and turns polling back
            // on.
            if (t.Enabled) { t_Elapsed(this.t, null); }
            else { AbortAC(); Finished(); }
        }

        private void watchBImg_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Hands over the live list, not a copy, while holding lockObj.
            lock (this.lockObj) { Statics.emailList.Init(this, this.mailList, this.nameTB.Text, this.lastSuccessfulReceive); }
        }

        #endregion // Gombok

        #region Időzítő

        private void timeoutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Switched off for the duration of the tick, so slow ticks cannot overlap.
            this.timeoutTimer.Enabled = false;
            Logger.Log("AccountController - " + this.data.felh + " - timeoutTimer_Elapsed start");
            // A local copy, because the UI thread may null ac in AbortAC during this tick.
            AccountChecker ac = this.ac;
            if (ac != null)
            {
                if (this.started != DateTime.MinValue)
                {
                    TimeSpan elapsed = DateTime.Now.Subtract(this.started);
                    // An abort needs both limits. Example: started 150 s ago with last checker
                    // activity 30 s ago, nothing happens. With last activity 130 s ago, the abort
                    // is queued. Ticks come every 10 s, so the abort lands within about one tick
                    // after 120 s of silence.
                    if (elapsed.TotalSeconds > 120)
                    {
                        if (DateTime.Now.Subtract(ac.lastActivityTime).TotalSeconds > 120)
                        {
                            this.Dispatcher.BeginInvoke(new Action(this.AbortAndFinish));
                            lock (this.lockObjErr) { this.errorList.Add(new ErrorStruct(DateTime.Now, "Process timeout", ErrorStruct.ErrorType.none)); }
                        }
                    }
                }
            }
            this.timeoutTimer.Enabled = !this.isDisposed;
            Logger.Log("AccountController - " + this.data.felh + " - timeoutTimer_Elapsed end");
        }

        /// <summary>
        /// AbortAC alone would leave the buttons disabled, so Finished follows to restore them and
        /// re-enable polling.
        /// </summary>
        private void AbortAndFinish()
        {
            Logger.Log("AccountController - " + this.data.felh + " - AbortAndFinish start");
            this.AbortAC(); this.Finished();
            Logger.Log("AccountController - " + this.data.felh + " - AbortAndFinish end");
        }

        #endregion // Időzítő

        #region Segéd

        protected string EmailCímÖsszeállítás(string felhnév, string szerver)
        {
            if (felhnév.IndexOf("@") > 0) { return felhnév; }

            List<int> pontIndexLista = new List<int>();
            for (int i = 0; i < szerver.Length; i++) { if (szerver[i] == '.') { pontIndexLista.Add(i); } }
            if (pontIndexLista.Count <= 1) { return felhnév + "@" + szerver; }

            return felhnév + "@" + szerver.Substring(pontIndexLista[pontIndexLista.Count - 2] + 1);
        }

        #region Delete

        /// <summary>
        /// Refused only while listing. A running body read or seen is aborted by InitAc, which
        /// raises its completion event with null data.
        /// </summary>
        internal void StartDelete(List<string> idList)
        {
            if (this.inDownload) { return; }

            this.t.Enabled = false;
            this.InitAc();

            this.editBImg.IsEnabled = false;
            this.editBImg.Source = (BitmapImage)this.Resources["editGImg"];
            // Unlike a download, the refresh button is disabled too, so a delete cannot be
            // cancelled from the control.
            this.refreshBImg.IsEnabled = false;
            this.refreshBImg.Source = (BitmapImage)this.Resources["refreshGImg"];
            this.watchBImg.IsEnabled = false;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchGImg"];

            this.ac.StartDelete(idList);

            // The busy flag and start time are set after the checker begins, so the watchdog
            // covers the delete.
            this.inDelete = true;
            this.started = DateTime.Now;
        }

        #endregion // Delete

        #region GetBody

        /// <summary>
        /// Refused while listing, deleting or marking seen. A body read already running is aborted
        /// by InitAc and reported with null data.
        /// </summary>
        internal void StartRead(string id)
        {
            if (this.inDownload || this.inDelete || this.inSeen) { return; }

            this.t.Enabled = false;
            this.InitAc();

            this.editBImg.IsEnabled = false;
            this.editBImg.Source = (BitmapImage)this.Resources["editGImg"];
            this.refreshBImg.IsEnabled = false;
            this.refreshBImg.Source = (BitmapImage)this.Resources["refreshGImg"];
            this.watchBImg.IsEnabled = false;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchGImg"];

            this.ac.StartGetBody(id);

            this.inGetBody = true;
            this.started = DateTime.Now;
        }

        #endregion // GetBody

        #region Seen

        /// <summary>
        /// Refused only while another seen runs. A download, delete or body read in progress is
        /// aborted by InitAc.
        /// </summary>
        internal void StartSeen(List<string> idList)
        {
            if (this.inSeen) { return; }

            this.t.Enabled = false;
            this.InitAc();

            this.editBImg.IsEnabled = false;
            this.editBImg.Source = (BitmapImage)this.Resources["editGImg"];
            this.refreshBImg.IsEnabled = false;
            this.refreshBImg.Source = (BitmapImage)this.Resources["refreshGImg"];
            this.watchBImg.IsEnabled = false;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchGImg"];

            this.ac.StartSeen(idList);

            this.inSeen = true;
            this.started = DateTime.Now;
        }

        /// <summary>
        /// okList is not used. The error goes under the lock, and the UI update goes to the
        /// Dispatcher.
        /// </summary>
        private void ac_Seen(AccountChecker ac, List<bool> okList, Exception exc)
        {
            if (exc != null) { lock (this.lockObjErr) { this.errorList.Add(new ErrorStruct(DateTime.Now, exc.Message, ErrorStruct.ErrorType.seen)); } }
            this.Dispatcher.BeginInvoke(new SeenProcDelegate(this.SeenProc), new object[] { exc });
        }
        private delegate void SeenProcDelegate(Exception exc);
        /// <summary>
        /// Works like DeletedProc: it restores the buttons and clears the flag, then triggers a new
        /// download so the list shows the changed flags.
        /// </summary>
        private void SeenProc(Exception exc)
        {
            this.started = DateTime.MinValue;
            this.editBImg.IsEnabled = true;
            this.editBImg.Source = (BitmapImage)this.Resources["editImg"];
            this.refreshBImg.IsEnabled = true;
            this.refreshBImg.Source = (BitmapImage)this.Resources["refreshImg"];
            this.watchBImg.IsEnabled = true;
            this.watchBImg.Source = (BitmapImage)this.Resources["watchImg"];
            this.inSeen = false;
            if (this.Seen != null) { this.Seen(this, exc); }
            this.t_Elapsed(this.t, null);
        }

        #endregion // Seen

        #endregion // Segéd

    }
}
