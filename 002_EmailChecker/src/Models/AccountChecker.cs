/*
 * Checks one mail account over IMAP or POP3 on background threads, with four operations: list
 * messages, delete messages, fetch one message body, and mark messages seen. Each operation has
 * the same shape. A Start method stores its input in a field and starts a thread unless one is
 * already running. The Execute method runs the worker, which opens its own connection, does the
 * work and closes it, then raises the matching event with either a result or the exception. A 100
 * ms timer then clears the thread field so the operation can be started again. IMAP logins run on
 * a helper thread that is polled for about ten seconds, and lastActivityTime is refreshed as work
 * proceeds so outside code can see when the checker last made progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using ImapX;
using ImapX.Enums;
using LumiSoft.Net.Mail;
using LumiSoft.Net.POP3.Client;
using Timer = System.Timers.Timer;
using Common;

namespace EmailChecker.Models
{
    /// <summary>
    /// Holds the connection settings for one account as public fields. Every event below is raised
    /// on a worker thread started by this class, not on the thread that called Start.
    /// </summary>
    public class AccountChecker
    {
        /// <summary>
        /// Raised by ExecuteGetBody. On success exc is null and smd holds the message, though under
        /// IMAP smd can be null when no message matched. On failure smd is null and exc carries the
        /// error.
        /// </summary>
        public delegate void BodyDownloadedEvent(AccountChecker ac, SimpleMailData smd, Exception exc);

        /// <summary>
        /// Raised by ExecuteDelete. On success okList has one entry per requested id, in request
        /// order, true where that message was removed. On failure okList is null.
        /// </summary>
        public delegate void DeletedEvent(AccountChecker ac, List<bool> okList, Exception exc);

        /// <summary>
        /// Raised by ExecuteDownload, with mailList null and exc set when DownloadData threw.
        /// </summary>
        public delegate void FinishedEvent(AccountChecker ac, List<SimpleMailData> mailList, Exception exc);

        /// <summary>
        /// Raised from DownloadData once per scanned message, with percent worked out from the loop
        /// index.
        /// </summary>
        public delegate void ProgressEvent(AccountChecker ac, int percent);

        /// <summary>
        /// Raised by ExecuteSeen, shaped like DeletedEvent: per-id flags on success, a null list
        /// plus exc on failure.
        /// </summary>
        public delegate void SeenEvent(AccountChecker ac, List<bool> okList, Exception exc);

        public bool isIMAP;
        public string password;
        public string server;
        /// <summary>
        /// Filters POP3 listings: -1 keeps messages received on today's calendar date, 0 keeps all
        /// messages, and a positive N keeps those received in the last N hours. Values below -1
        /// match no message in DownloadData.
        /// </summary>
        public int pop3HourLimit;
        public int port;
        public string user;

        public AccountChecker(string server, int port, string user, string password, bool isSSL, bool isIMAP,
            int pop3HourLimit)
        {
            this.server = server;
            this.port = port;
            this.user = user;
            this.password = password;
            this.isSSL = isSSL;
            this.isIMAP = isIMAP;
            this.pop3HourLimit = pop3HourLimit;
        }

        /// <summary>
        /// Passed both to ImapClient.UseSsl and to POP3_Client.Connect.
        /// </summary>
        public bool isSSL;

        /// <summary>
        /// A non-null thread field means that operation is in progress, so its Start method returns
        /// without doing anything. The field is cleared by the Abort method or by the dispose
        /// timer.
        /// </summary>
        protected Thread thrDownload;
        protected Thread thrDelete;
        protected Thread thrBody;
        protected Thread thrSeen;

        public event FinishedEvent Finished;
        public event ProgressEvent Progress;
        public event DeletedEvent Deleted;
        public event BodyDownloadedEvent BodyDownloaded;
        public event SeenEvent Seen;

        /// <summary>
        /// Runs Connect and Login on a thread of its own so the caller can poll with a time limit
        /// and abort a login that hangs. The caller reads ic, isError and error only after finished
        /// becomes true.
        /// </summary>
        private class IMAPConnectAndLogin
        {
            private Thread thr;

            private string server;
            private string user;
            private string password;
            private bool isSSL;
            private int port;

            /// <summary>
            /// The logged-in client is handed to the caller only when finished is true and isError
            /// is false; on error it has already been disposed.
            /// </summary>
            public ImapClient ic;
            public bool finished;
            public bool isError;
            public string error = "";

            /// <summary>
            /// The thread starts at once, so polling of finished can begin as soon as the
            /// constructor returns.
            /// </summary>
            public IMAPConnectAndLogin(string server, int port, bool isSSL, string user, string password)
            {
                this.server = server;
                this.port = port;
                this.isSSL = isSSL;
                this.user = user;
                this.password = password;

                thr = new Thread(Do);
                thr.Start();
            }

            /// <summary>
            /// Kills the login thread and then disposes the client. If Do had not yet assigned ic,
            /// Dispose fails on null and the exception is swallowed.
            /// </summary>
            public void Abort()
            {
                thr.Abort();
                try
                {
                    ic.Dispose();
                }
                catch (Exception)
                {
                }
            }

            private void Do()
            {
                ic = new ImapClient();
                ic.Host = server;
                ic.Port = port;
                ic.UseSsl = isSSL;
                ic.Credentials = new ImapX.Authentication.PlainCredentials(user, password);
                try
                {
                    ic.Connect();
                    ic.Login();
                }
                catch (Exception exc)
                {
                    // On failure the client is disposed here, so the caller receives only the
                    // error message and never a half-open connection.
                    isError = true;
                    error = exc.Message;
                    try { ic.Dispose(); } catch { }
                }

                // Set on both the success and the error path, after ic and isError are final, so a
                // poller that sees true reads consistent state.
                finished = true;
            }
        }

        /// <summary>
        /// Starts a listing unless one is already running. The result arrives through Finished, not
        /// as a return value.
        /// </summary>
        public void StartDownload()
        {
            Logger.Log("AccountChecker - " + user + " - StartDownload start");
            if (thrDownload != null)
                return;

            lastActivityTime = DateTime.Now;
            thrDownload = new Thread(ExecuteDownload);
            thrDownload.Start();
            Logger.Log("AccountChecker - " + user + " - StartDownload end");
        }

        /// <summary>
        /// Aborts the running listing thread and clears the field so StartDownload can run again at
        /// once, without waiting for the dispose timer.
        /// </summary>
        public void AbortDownload()
        {
            Logger.Log("AccountChecker - " + user + " - AbortDownload start");
            if (thrDownload == null)
                return;

            try
            {
                thrDownload.Abort();
            }
            catch (Exception)
            {
            }

            thrDownload = null;
            Logger.Log("AccountChecker - " + user + " - AbortDownload end");
        }

        /// <summary>
        /// Thread body for StartDownload. Any exception from DownloadData is turned into a Finished
        /// call with a null list, so callers learn of the failure only through the event.
        /// </summary>
        protected void ExecuteDownload()
        {
            Logger.Log("AccountChecker - " + user + " - ExecuteDownload start");
            List<SimpleMailData> mailList;

            try
            {
                mailList = DownloadData();
                Logger.Log("AccountChecker - " + user + " - ExecuteDownload Finished start");
                if (Finished != null)
                    Finished(this, mailList, null);
                Logger.Log("AccountChecker - " + user + " - ExecuteDownload Finished end");
            }
            catch (Exception exc)
            {
                Logger.Log("AccountChecker - " + user + " - ExecuteDownload exception: " + exc.Message);
                Logger.Log("AccountChecker - " + user + " - ExecuteDownload exception Finished start");
                if (Finished != null)
                    Finished(this, null, exc);
                Logger.Log("AccountChecker - " + user + " - ExecuteDownload exception Finished end");
            }

            // The thread field is cleared 100 ms later from a timer thread rather than here. Until
            // then StartDownload still sees the field set and returns early.
            var thrDownloadDisposeTimer = new Timer();
            thrDownloadDisposeTimer.Interval = 100;
            thrDownloadDisposeTimer.Elapsed += thrDownloadDisposeTimer_Elapsed;
            thrDownloadDisposeTimer.Start();

            Logger.Log("AccountChecker - " + user + " - ExecuteDownload end");
        }

        /// <summary>
        /// Disabling the timer makes this handler run once per finished operation.
        /// </summary>
        void thrDownloadDisposeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (sender as Timer).Enabled = false;
            thrDownload = null;
        }

        /// <summary>
        /// Stays MinValue until an operation starts. It is then refreshed at each start and at each
        /// scanned message.
        /// </summary>
        public DateTime lastActivityTime = DateTime.MinValue;

        /// <summary>
        /// Under IMAP, returns the unseen inbox messages whose UId is above zero. Under POP3,
        /// returns all inbox messages that have a UID and pass the pop3HourLimit filter. Each entry
        /// carries the id, sender name, sender address, date and subject.
        /// </summary>
        protected List<SimpleMailData> DownloadData()
        {
            Logger.Log("AccountChecker - " + user + " - DownloadData start");

            if (isIMAP)
            {
                Logger.Log("AccountChecker - " + user + " - DownloadData connect login start");

                ImapClient ic = null;

                // Polls every 500 ms for up to 10 s. For example, a login that takes 3 s is seen
                // about six checks later. A login that hangs is given up after roughly 10.5 s,
                // aborted, and reported as "Login timeout.".
                IMAPConnectAndLogin acl = new IMAPConnectAndLogin(server, port, isSSL, user, password);
                DateTime loginSt = DateTime.Now;
                while (!acl.finished && (DateTime.Now.Subtract(loginSt).TotalSeconds <= 10))
                    Thread.Sleep(500);

                if (!acl.finished)
                {
                    acl.Abort();
                    acl = null;
                    throw new Exception("Login timeout.");
                }

                // A login error is rethrown as a new exception carrying only the saved message
                // text.
                if (acl.isError)
                {
                    throw new Exception(acl.error);
                }

                Logger.Log("AccountChecker - " + user + " - DownloadData connect login end");
                ic = acl.ic;

                // Folder examination is turned off and the fetch mode is limited to flags, headers
                // and body structure before the inbox is used.
                ic.Behavior.ExamineFolders = false;
                ic.Behavior.MessageFetchMode = MessageFetchMode.Flags | MessageFetchMode.Headers | MessageFetchMode.BodyStructure;

                List<SimpleMailData> mailList = new List<SimpleMailData>();
                try
                {
                    // Only messages without the \Seen flag are returned. The fetch mode passed to
                    // Search is -1 cast to MessageFetchMode, a value with every bit set.
                    var mails = ic.Folders.Inbox.Search("UNSEEN", unchecked((MessageFetchMode)(-1)));
                    Logger.Log("AccountChecker - " + user + " - DownloadData Search end");
                    for (int i = 0; i < mails.Length; i++)
                    {
                        Logger.Log("AccountChecker - " + user + " - DownloadData for start i=" + i);

                        // Refreshed per message so a long scan still shows activity.
                        lastActivityTime = DateTime.Now;

                        try
                        {
                            var mail = mails[i];

                            // Messages without a positive UId are skipped but still counted for
                            // progress.
                            if (mail.UId > 0)
                            {
                                string fromName = mail.From == null ? "" : mail.From.DisplayName;
                                string fromEmail = mail.From == null ? "" : mail.From.Address;
                                // A missing date becomes DateTime.MinValue; a present one is used
                                // without conversion to local time.
                                DateTime date = mail.Date == null ? DateTime.MinValue : (DateTime) mail.Date;
                                var smd = new SimpleMailData(mail.UId.ToString(), fromName, fromEmail, date);
                                smd.subject = mail.Subject;
                                mailList.Add(smd);
                            }
                        }
                        catch (Exception exc)
                        {
                            throw exc;
                        }

                        // Reaches 100 on the last message: with 4 messages the values are 25, 50,
                        // 75 and 100. The loop body runs only when Length is above zero, so the
                        // division never has a zero divisor.
                        if (Progress != null)
                            Progress(this, (i + 1)*100/mails.Length);

                        Logger.Log("AccountChecker - " + user + " - DownloadData for end i=" + i);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("AccountChecker - " + user + " - DownloadData exception: " + e.Message);
                    throw e;
                }
                finally
                {
                    // Disconnect and Dispose errors are swallowed so that they neither replace an
                    // exception already in flight nor stop a successful result from being
                    // returned.
                    if (ic != null)
                    {
                        try
                        {
                            ic.Disconnect();
                        }
                        catch
                        {
                        }
                        try
                        {
                            ic.Dispose();
                        }
                        catch
                        {
                        }
                        ic = null;
                    }
                }

                Logger.Log("AccountChecker - " + user + " - DownloadData end");
                return mailList;
            }

            // In POP3 mode the client connects inside the try block, so the finally cleanup also
            // runs after a connect failure.
            POP3_Client pc = new POP3_Client();

            // Marks activity before the POP3 connect, which can take a while.
            lastActivityTime = DateTime.Now;
            var mailList2 = new List<SimpleMailData>();

            // Builds the cutoff for the pop3HourLimit filter. For example, with a limit of 6 at
            // 14:00 the cutoff is 08:00 today. With 0 it is MinValue, and with -1 it stays at the
            // current time, where only its date is used.
            DateTime dtCurrentTime = DateTime.Now;
            if (pop3HourLimit != -1)
            {
                if (pop3HourLimit == 0)
                    dtCurrentTime = DateTime.MinValue;
                else if (pop3HourLimit > 0)
                    dtCurrentTime = dtCurrentTime.AddHours(-pop3HourLimit);
            }

            try
            {
                pc.Connect(server, port, isSSL);
                pc.Login(user, password);
                int cnt = pc.Messages.Count;
                for (int i = 0; i < cnt; i++)
                {
                    lastActivityTime = DateTime.Now;

                    POP3_ClientMessage msg = pc.Messages[i];
                    Mail_Message header = Mail_Message.ParseFromByte(msg.HeaderToByte());
                    // Header dates are converted to local time so they compare correctly with the
                    // local cutoff.
                    DateTime receiveTime = (header.Date).ToLocalTime();

                    // Messages without a UID are skipped, because later delete, body and seen
                    // calls find messages by this id.
                    if (!string.IsNullOrEmpty(msg.UID))
                    {
                        // With -1, only the year, month and day are compared, so a message from
                        // 23:59 yesterday is dropped. With a positive limit the full timestamp is
                        // compared against the cutoff.
                        if ((pop3HourLimit == -1 && (receiveTime.Year == dtCurrentTime.Year && receiveTime.Month == dtCurrentTime.Month && receiveTime.Day == dtCurrentTime.Day))
                            || (pop3HourLimit == 0)
                            || (pop3HourLimit > 0 && receiveTime >= dtCurrentTime))
                        {
                            // add new mail

                            SimpleMailData smd = new SimpleMailData(msg.UID, header.From != null ? header.From[0].DisplayName : "", header.From != null ? header.From[0].Address : "", receiveTime);
                            smd.subject = header.Subject;
                            mailList2.Add(smd);
                        }
                    }
                    // Unlike the IMAP branch, this uses i rather than i + 1: with 4 messages the
                    // values are 0, 25, 50 and 75.
                    if (Progress != null)
                        Progress(this, i*100/cnt);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                try
                {
                    pc.Disconnect();
                }
                catch
                {
                }
                try
                {
                    pc.Dispose();
                }
                catch
                {
                }
            }

            Logger.Log("AccountChecker - " + user + " - DownloadData end");
            return mailList2;
        }

        /// <summary>
        /// Holds a copy of the ids given to StartDelete. It is read by DeleteEmail on the worker
        /// thread and cleared by the dispose timer.
        /// </summary>
        protected List<string> deleteIDList = new List<string>();

        /// <summary>
        /// Copies idList, so changes the caller makes to its list after this call do not affect the
        /// running deletion.
        /// </summary>
        public void StartDelete(List<string> idList)
        {
            if (thrDelete != null)
                return;

            lastActivityTime = DateTime.Now;
            deleteIDList.Clear();
            deleteIDList.AddRange(idList);
            thrDelete = new Thread(ExecuteDelete);
            thrDelete.Start();
        }

        public void AbortDelete()
        {
            if (thrDelete == null)
                return;

            try
            {
                thrDelete.Abort();
            }
            catch (Exception)
            {
            }

            thrDelete = null;
        }

        /// <summary>
        /// Thread body for StartDelete. It reports the per-id flags, or the exception, through
        /// Deleted.
        /// </summary>
        protected void ExecuteDelete()
        {
            List<bool> deletedList;

            try
            {
                deletedList = DeleteEmail(deleteIDList);
                if (Deleted != null)
                    Deleted(this, deletedList, null);
            }
            catch (Exception exc)
            {
                if (Deleted != null)
                    Deleted(this, null, exc);
            }

            var thrDeleteDisposeTimer = new Timer();
            thrDeleteDisposeTimer.Interval = 100;
            thrDeleteDisposeTimer.Elapsed += thrDeleteDisposeTimer_Elapsed;
            thrDeleteDisposeTimer.Start();
        }

        /// <summary>
        /// Besides freeing the thread slot, this empties the id list once the run is over.
        /// </summary>
        void thrDeleteDisposeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (sender as Timer).Enabled = false;
            thrDelete = null;
            deleteIDList.Clear();
        }

        /// <summary>
        /// Returns one flag per entry in deleteIDList, in the same order and initially false. Under
        /// IMAP only unseen inbox messages are searched, so an id belonging to a seen message stays
        /// false. Under POP3 each matching message is only marked for deletion, which by the POP3
        /// protocol takes effect when the session ends with QUIT.
        /// </summary>
        protected List<bool> DeleteEmail(List<string> deleteIDList)
        {
            if (isIMAP)
            {
                List<bool> deletedList = new List<bool>();
                for (int i = 0; i < deleteIDList.Count; i++)
                    deletedList.Add(false);

                Logger.Log("AccountChecker - " + user + " - DownloadData connect login start");

                ImapClient ic = null;

                IMAPConnectAndLogin acl = new IMAPConnectAndLogin(server, port, isSSL, user, password);
                DateTime loginSt = DateTime.Now;
                while (!acl.finished && (DateTime.Now.Subtract(loginSt).TotalSeconds <= 10))
                    Thread.Sleep(500);

                if (!acl.finished)
                {
                    acl.Abort();
                    acl = null;
                    throw new Exception("Login timeout.");
                }

                if (acl.isError)
                {
                    throw new Exception(acl.error);
                }

                Logger.Log("AccountChecker - " + user + " - DownloadData connect login end");
                ic = acl.ic;

                ic.Behavior.ExamineFolders = false;
                ic.Behavior.MessageFetchMode = MessageFetchMode.Flags | MessageFetchMode.Headers | MessageFetchMode.BodyStructure;

                try
                {
                    int cnt = 0;
                    var mails = ic.Folders.Inbox.Search("UNSEEN", unchecked((MessageFetchMode)(-1)));
                    for (int i = 0; i < mails.Length; i++)
                    {
                        lastActivityTime = DateTime.Now;

                        try
                        {
                            var mail = mails[i];
                            // IndexOf returns the first position of the id. If the list holds the
                            // same id twice, only the first slot can become true.
                            var idIndex = deleteIDList.IndexOf(mail.UId.ToString());

                            if (idIndex > -1)
                            {
                                // The flag follows the result of Remove, but the match counts
                                // toward the early exit either way.
                                if (mail.Remove())
                                    deletedList[idIndex] = true;
                                cnt++;
                                // Stops scanning once as many matches as requested ids have been
                                // found. For example, with 2 ids and 50 unseen messages, the loop
                                // ends right after the second match.
                                if (cnt == deleteIDList.Count)
                                    break;
                            }
                        }
                        catch (Exception exc)
                        {
                            throw exc;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (ic != null)
                    {
                        try
                        {
                            ic.Disconnect();
                        }
                        catch
                        {
                        }
                        try
                        {
                            ic.Dispose();
                        }
                        catch
                        {
                        }
                        ic = null;
                    }
                }
                return deletedList;
            }

            POP3_Client pc = new POP3_Client();

            lastActivityTime = DateTime.Now;
            var deletedList2 = new List<bool>();
            for (int i = 0; i < deleteIDList.Count; i++)
                deletedList2.Add(false);

            int cnt2 = 0;

            try
            {
                pc.Connect(server, port, isSSL);
                pc.Login(user, password);
                int cnt = pc.Messages.Count;
                for (int i = 0; i < cnt; i++)
                {
                    lastActivityTime = DateTime.Now;

                    POP3_ClientMessage msg = pc.Messages[i];
                    Mail_Message header = Mail_Message.ParseFromByte(msg.HeaderToByte());

                    // Messages are matched by their POP3 UID string; IndexOf is evaluated again on
                    // the next lines to find the flag slot.
                    if (deleteIDList.IndexOf(msg.UID) > -1)
                    {
                        // Marking only flags the message on the server; each marked message is
                        // reported as true without any further check.
                        msg.MarkForDeletion();
                        deletedList2[deleteIDList.IndexOf(msg.UID)] = true;
                        cnt2++;
                        if (cnt2 == deleteIDList.Count)
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                try
                {
                    pc.Disconnect();
                }
                catch
                {
                }
                try
                {
                    pc.Dispose();
                }
                catch
                {
                }
            }

            return deletedList2;
        }

        /// <summary>
        /// The UID wanted by GetBody. It is empty while no body fetch is running.
        /// </summary>
        private string getBodyID = "";

        /// <summary>
        /// Stores the id and starts the fetch unless one is already running. The message arrives
        /// through BodyDownloaded.
        /// </summary>
        public void StartGetBody(string mailID)
        {
            if (thrBody != null)
                return;

            lastActivityTime = DateTime.Now;
            getBodyID = mailID;
            thrBody = new Thread(ExecuteGetBody);
            thrBody.Start();
        }

        public void AbortGetBody()
        {
            if (thrBody == null)
                return;

            try
            {
                thrBody.Abort();
            }
            catch (Exception)
            {
            }

            thrBody = null;
        }

        /// <summary>
        /// Thread body for StartGetBody. It reports the message, or the exception, through
        /// BodyDownloaded.
        /// </summary>
        protected void ExecuteGetBody()
        {
            SimpleMailData smd;

            try
            {
                smd = GetBody();
                if (BodyDownloaded != null)
                    BodyDownloaded(this, smd, null);
            }
            catch (Exception exc)
            {
                if (BodyDownloaded != null)
                    BodyDownloaded(this, null, exc);
            }

            var thrBodyDisposeTimer = new Timer();
            thrBodyDisposeTimer.Interval = 100;
            thrBodyDisposeTimer.Elapsed += thrBodyDisposeTimer_Elapsed;
            thrBodyDisposeTimer.Start();
        }

        void thrBodyDisposeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (sender as Timer).Enabled = false;
            // Resets the requested id together with the thread slot.
            thrBody = null;
            getBodyID = "";
        }

        /// <summary>
        /// Fetches the full content of the message whose id is in getBodyID. Under IMAP it returns
        /// the last matching message with a positive UId, or null if none matched. Under POP3 it
        /// stops at the first UID match and throws if nothing matches.
        /// </summary>
        protected SimpleMailData GetBody()
        {
            if (isIMAP)
            {
                SimpleMailData smd = null;

                Logger.Log("AccountChecker - " + user + " - DownloadData connect login start");

                ImapClient ic = null;

                IMAPConnectAndLogin acl = new IMAPConnectAndLogin(server, port, isSSL, user, password);
                DateTime loginSt = DateTime.Now;
                while (!acl.finished && (DateTime.Now.Subtract(loginSt).TotalSeconds <= 10))
                    Thread.Sleep(500);

                if (!acl.finished)
                {
                    acl.Abort();
                    acl = null;
                    throw new Exception("Login timeout.");
                }

                if (acl.isError)
                {
                    throw new Exception(acl.error);
                }

                Logger.Log("AccountChecker - " + user + " - DownloadData connect login end");
                ic = acl.ic;

                ic.Behavior.ExamineFolders = false;
                // The fetch mode here adds internal date, size and body, because this path needs
                // the message content and not just the listing headers.
                ic.Behavior.MessageFetchMode = MessageFetchMode.Flags |
                    MessageFetchMode.InternalDate |
                    MessageFetchMode.Size |
                    MessageFetchMode.Headers |
                    MessageFetchMode.BodyStructure |
                    MessageFetchMode.Body;

                try
                {
                    // The search criterion is built by appending the id; for example, id "42"
                    // gives "UID 42". Unlike the listing, this search is not limited to unseen
                    // messages.
                    var mails = ic.Folders.Inbox.Search("UID " + getBodyID, unchecked((MessageFetchMode)(-1)));
                    for (int i = 0; i < mails.Length; i++)
                    {
                        lastActivityTime = DateTime.Now;

                        try
                        {
                            var mail = mails[i];

                            if (mail.UId > 0)
                            {
                                string fromName = mail.From == null ? "" : mail.From.DisplayName;
                                string fromEmail = mail.From == null ? "" : mail.From.Address;
                                // The date is converted to local time here, matching what the POP3
                                // path does.
                                DateTime date = mail.Date == null ? DateTime.MinValue : ((DateTime) mail.Date).ToLocalTime();

                                smd = new SimpleMailData(mail.UId.ToString(), fromName, fromEmail, date);
                                smd.subject = mail.Subject;

                                smd.bodyIsHtml = mail.Body.HasHtml;

                                if (mail.Body != null)
                                {
                                    // HTML takes priority, and only one of bodyHtml and bodyText
                                    // is filled, as chosen by bodyIsHtml.
                                    if (mail.Body.HasHtml)
                                    {
                                        smd.bodyHtml = mail.Body.Html;
                                    }
                                    else
                                    {
                                        smd.bodyText = mail.Body.Text;
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            throw exc;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (ic != null)
                    {
                        try
                        {
                            ic.Disconnect();
                        }
                        catch
                        {
                        }
                        try
                        {
                            ic.Dispose();
                        }
                        catch
                        {
                        }
                        ic = null;
                    }
                }

                return smd;
            }
            else
            {
                SimpleMailData smd = null;

                POP3_Client pc = new POP3_Client();

                lastActivityTime = DateTime.Now;

                DateTime dtCurrentTime = DateTime.Now;
                if (pop3HourLimit != -1)
                {
                    if (pop3HourLimit == 0)
                        dtCurrentTime = DateTime.MinValue;
                    else if (pop3HourLimit > 0)
                        dtCurrentTime = dtCurrentTime.AddHours(-pop3HourLimit);
                }

                try
                {
                    pc.Connect(server, port, isSSL);
                    pc.Login(user, password);
                    int cnt = pc.Messages.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        lastActivityTime = DateTime.Now;

                        POP3_ClientMessage msg = pc.Messages[i];
                        // Only the header is parsed for each message, so the full message is
                        // downloaded just for the one whose UID matches.
                        Mail_Message header = Mail_Message.ParseFromByte(msg.HeaderToByte());
                        DateTime receiveTime = (header.Date).ToLocalTime();

                        if (msg.UID == getBodyID)
                        {
                            // Parsing the full message replaces the header-only parse, which lets
                            // the body properties be read below.
                            header = Mail_Message.ParseFromByte(msg.MessageToByte());

                            // The body view uses header.Sender, or the first From address as the
                            // listing does when there is no Sender header.
                            Mail_t_Mailbox sender = header.Sender != null ? header.Sender : (header.From != null ? header.From[0] : null);
                            smd = new SimpleMailData(msg.UID, sender != null ? sender.DisplayName : "", sender != null ? sender.Address : "", receiveTime);
                            smd.subject = header.Subject;

                            // A non-empty HTML part makes the body HTML; otherwise the plain text
                            // part is used.
                            smd.bodyIsHtml = !string.IsNullOrEmpty(header.BodyHtmlText);
                            if (smd.bodyIsHtml)
                            {
                                smd.bodyHtml = header.BodyHtmlText;
                            }
                            else
                            {
                                smd.bodyText = header.BodyText;
                            }
                            // The loop stops at the first message with this UID.
                            break;
                        }
                    }
                    // Throws the localized text from Texts.Get when no message carried the
                    // requested UID; this also covers an empty mailbox.
                    if (smd == null)
                    {
                        throw new Exception(Texts.Get("exc_not_exist"));
                    }
                }
                catch (Exception exc)
                {
                    throw exc;
                }
                finally
                {
                    try
                    {
                        pc.Disconnect();
                    }
                    catch
                    {
                    }
                    try
                    {
                        pc.Dispose();
                    }
                    catch
                    {
                    }
                }

                return smd;
            }
        }

        /// <summary>
        /// Holds a copy of the ids given to StartSeen. It is read by SeenEmail and cleared by the
        /// dispose timer.
        /// </summary>
        protected List<string> seenIDList = new List<string>();

        /// <summary>
        /// Copies the ids and starts the marking thread unless one is already running. Per-id flags
        /// come back through Seen.
        /// </summary>
        public void StartSeen(List<string> idList)
        {
            if (thrSeen != null)
                return;

            lastActivityTime = DateTime.Now;
            seenIDList.Clear();
            seenIDList.AddRange(idList);
            thrSeen = new Thread(ExecuteSeen);
            thrSeen.Start();
        }

        public void AbortSeen()
        {
            if (thrSeen == null)
                return;

            try
            {
                thrSeen.Abort();
            }
            catch (Exception)
            {
            }

            thrSeen = null;
        }

        /// <summary>
        /// Thread body for StartSeen. It reports the flags, or the exception, through Seen.
        /// </summary>
        protected void ExecuteSeen()
        {
            List<bool> setSeenList;

            try
            {
                setSeenList = SeenEmail(seenIDList);
                if (Seen != null)
                    Seen(this, setSeenList, null);
            }
            catch (Exception exc)
            {
                if (Seen != null)
                    Seen(this, null, exc);
            }

            var thrSeenDisposeTimer = new Timer();
            thrSeenDisposeTimer.Interval = 100;
            thrSeenDisposeTimer.Elapsed += thrSeenDisposeTimer_Elapsed;
            thrSeenDisposeTimer.Start();
        }

        void thrSeenDisposeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            (sender as Timer).Enabled = false;
            thrSeen = null;
            seenIDList.Clear();
        }

        /// <summary>
        /// Under IMAP, returns one flag per entry in seenIDList, in the same order, true where the
        /// matching unseen inbox message was marked seen. The flag list is only built inside the
        /// IMAP branch.
        /// </summary>
        protected List<bool> SeenEmail(List<string> seenIDList)
        {
            List<bool> setSeenList = new List<bool>();

            if (isIMAP)
            {
                for (int i = 0; i < seenIDList.Count; i++)
                    setSeenList.Add(false);

                Logger.Log("AccountChecker - " + user + " - DownloadData connect login start");

                ImapClient ic = null;

                IMAPConnectAndLogin acl = new IMAPConnectAndLogin(server, port, isSSL, user, password);
                DateTime loginSt = DateTime.Now;
                while (!acl.finished && (DateTime.Now.Subtract(loginSt).TotalSeconds <= 10))
                    Thread.Sleep(500);

                if (!acl.finished)
                {
                    acl.Abort();
                    acl = null;
                    throw new Exception("Login timeout.");
                }

                if (acl.isError)
                {
                    throw new Exception(acl.error);
                }

                Logger.Log("AccountChecker - " + user + " - DownloadData connect login end");
                ic = acl.ic;

                ic.Behavior.ExamineFolders = false;
                ic.Behavior.MessageFetchMode = MessageFetchMode.Flags | MessageFetchMode.Headers | MessageFetchMode.BodyStructure;

                try
                {
                    int cnt = 0;
                    // Only unseen messages are searched, so an id that is already seen, or that is
                    // missing from the inbox, keeps the value false.
                    var mails = ic.Folders.Inbox.Search("UNSEEN", unchecked((MessageFetchMode)(-1)));
                    for (int i = 0; i < mails.Length; i++)
                    {
                        lastActivityTime = DateTime.Now;

                        try
                        {
                            var mail = mails[i];
                            var idIndex = seenIDList.IndexOf(mail.UId.ToString());

                            if (idIndex > -1)
                            {
                                // The flag is set to true right after the assignment, without
                                // checking any result from the server.
                                mail.Seen = true;
                                setSeenList[idIndex] = true;
                                
                                cnt++;
                                // Stops early once every requested id has been matched; with
                                // duplicate ids in the list the count can fall short, and the scan
                                // then runs to the end.
                                if (cnt == seenIDList.Count)
                                    break;
                            }
                        }
                        catch (Exception exc)
                        {
                            throw exc;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (ic != null)
                    {
                        try
                        {
                            ic.Disconnect();
                        }
                        catch
                        {
                        }
                        try
                        {
                            ic.Dispose();
                        }
                        catch
                        {
                        }
                        ic = null;
                    }
                }
            }

            return setSeenList;
        }
    }
}
