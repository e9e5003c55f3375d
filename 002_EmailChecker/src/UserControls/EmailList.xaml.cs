/*
 * Shows one account's message list and lets the user sort it by column, tick messages to delete or
 * mark as seen, open a message body in an HTML viewer, and view the account's error list. Init
 * binds the control to an AccountController, fills the header and the list, and subscribes to the
 * controller's events. Each Start* call disables the control, and the matching event handler
 * reports any exception. Handlers ignore events whose sender is not the controller from the latest
 * Init. InitCalled is raised after Init and after many of the user actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using EmailChecker.Models;
using static EmailChecker.Models.Beállítások;
using EmailChecker.Windows;
using Common;

namespace EmailChecker.UserControls {
    public partial class EmailList : UserControl {
        /// <summary>
        /// Signature of InitCalled; listeners get no arguments.
        /// </summary>
        public delegate void InitCalledEvent();

        /// <summary>
        /// Az Init meghívása után hívódik meg.
        /// </summary>
        public event InitCalledEvent InitCalled;
        /// <summary>
        /// Null until the first Init call; every controller event handler compares its sender
        /// against this field.
        /// </summary>
        private AccountController ac;
        /// <summary>
        /// One viewer is reused for every opened body; SetText replaces its content before each
        /// ShowDialog.
        /// </summary>
        HtmlViewer htmlViewer = new HtmlViewer();

        /// <summary>
        /// Clears the name and last-receive texts and fills localized captions, including the
        /// previewText TextBlock kept in the control's resources.
        /// </summary>
        public EmailList() {
            InitializeComponent();

            this.nameTB.Text = "";
            this.lastRecTB.Text = "";
            senderCol.Content = Texts.Get("emaillist_sender");
            subjectCol.Content = Texts.Get("emaillist_subject");
            timeCol.Content = Texts.Get("emaillist_time");
            this.delTB.Text = Texts.Get("emaillist_delete");
            this.seenTB.Text = Texts.Get("emaillist_seen");
            this.errorListTB.Text = Texts.Get("emaillist_errorlist");
            (this.Resources["previewText"] as TextBlock).Text = Texts.Get("emaillist_preview");
        }

        /// <summary>
        /// Can be called again for another account or for the same one; it replaces the header
        /// texts, the list and the bound controller.
        /// </summary>
        public void Init(AccountController ac, List<SimpleMailData> mailList, string name, DateTime lastReceive) {
            this.ac = ac;
            this.nameTB.Text = name;

            string n = nameTB.Text;
            int i = n.IndexOf("@");
            // The '@' must not be first, and at least two characters must follow it. For a name of
            // length 10 with '@' at index 4, the name box keeps indices 0 to 4, including '@', and
            // the server box the last 5 characters, which also become an http link.
            if ((i > 0) && (i < (n.Length - 2))) {
                this.nameTB.Text = n.Substring(0, i + 1);
                this.serverTB.Text = n.Substring(i + 1, n.Length - i - 1);
                this.serverHL.NavigateUri = new Uri("http://" + this.serverTB.Text);
            } else {
                this.serverTB.Text = "";
                this.serverHL.NavigateUri = null;
            }

            // Marking as seen is offered only when the account data is IMAPAdat.
            seenB.Visibility = (ac.data is IMAPAdat) ? Visibility.Visible : Visibility.Collapsed;
            // DateTime.MinValue means there is no receive time and shows as blank.
            this.lastRecTB.Text = lastReceive == DateTime.MinValue ? "" : lastReceive.ToString("yyyy. MM. dd. HH:mm");
            // The old list is dropped at once, and the new one is bound later by SetList, queued
            // on the dispatcher, which runs after Init returns.
            this.list.ItemsSource = null;
            this.list.Items.Refresh();
            this.Dispatcher.BeginInvoke(new SetListDelegate(this.SetList), new object[] { mailList });

            // Removing each handler before adding it keeps one subscription per handler when Init
            // is repeated with the same controller; subscriptions on an earlier controller stay,
            // so handlers filter by sender.
            ac.EmailDeleted -= ac_EmailDeleted;
            ac.EmailDeleted += ac_EmailDeleted;
            ac.BodyDownloaded -= ac_BodyDownloaded;
            ac.BodyDownloaded += ac_BodyDownloaded;
            ac.DownloadStarted -= ac_DownloadStarted;
            ac.DownloadStarted += ac_DownloadStarted;
            ac.DownloadEnded -= ac_DownloadEnded;
            ac.DownloadEnded += ac_DownloadEnded;
            ac.Seen -= ac_Seen;
            ac.Seen += ac_Seen;

            // Re-enables the control in case an earlier download left it disabled.
            this.IsEnabled = true;
            if (InitCalled != null)
                InitCalled();
        }

        /// <summary>
        /// Disables the whole control while this controller downloads; ac_DownloadEnded enables it
        /// again.
        /// </summary>
        void ac_DownloadStarted(AccountController ac) {
            if (ac == this.ac) {
                this.IsEnabled = false;
            }
        }

        /// <summary>
        /// Refreshes the time and the list in the same way as Init.
        /// </summary>
        void ac_DownloadEnded(AccountController ac, List<SimpleMailData> mailList, DateTime lastReceive) {
            if (ac == this.ac) {
                this.lastRecTB.Text = lastReceive == DateTime.MinValue ? "" : lastReceive.ToString("yyyy. MM. dd. HH:mm");
                this.list.ItemsSource = null;
                this.list.Items.Refresh();
                this.Dispatcher.BeginInvoke(new SetListDelegate(this.SetList), new object[] { mailList });
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Delegate type needed for the BeginInvoke calls that queue SetList.
        /// </summary>
        delegate void SetListDelegate(List<SimpleMailData> mailList);
        /// <summary>
        /// If the user had sorted before, that column is sorted again with repeat true, so the new
        /// data keeps the previous direction.
        /// </summary>
        void SetList(List<SimpleMailData> mailList) {
            this.list.ItemsSource = mailList;
            this.list.Items.Refresh();
            if (_CurSortCol != null)
                Sort(_CurSortCol, true);
        }

        /// <summary>
        /// Header currently sorted and the arrow adorner drawn on it; both are null until the first
        /// sort and are set together.
        /// </summary>
        GridViewColumnHeader _CurSortCol = null;
        SortAdorner _CurAdorner = null;
        /// <summary>
        /// A header click is never a repeat, so clicking the already sorted header flips its
        /// direction.
        /// </summary>
        void SortClick(object sender, RoutedEventArgs e) {
            GridViewColumnHeader column = sender as GridViewColumnHeader;
            Sort(column, false);
        }

        /// <summary>
        /// column.Tag holds the property name to sort by. Trace: the first click on Time gives
        /// Ascending, a second click on Time starts at Ascending, matches the adorner and flips to
        /// Descending, and a click on Subject then gives Ascending again.
        /// </summary>
        void Sort(GridViewColumnHeader column, bool repeat) {
            string sortBy = column.Tag as string;
            var dataView = CollectionViewSource.GetDefaultView(list.ItemsSource);

            // The view is null when no list is bound, and then nothing changes.
            if (dataView == null) {
                return;
            }

            // Removes the old arrow and all sort keys before the new ones are added.
            if (_CurSortCol != null) {
                AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
                dataView.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            if ((_CurSortCol == column) && (repeat == true)) {
                newDir = _CurAdorner.Direction;
            } else {
                newDir = ListSortDirection.Ascending;
            }

            // _CurAdorner is non-null here, because it is set whenever _CurSortCol is.
            if ((_CurSortCol == column) && (_CurAdorner.Direction == newDir) && !repeat) {
                newDir = newDir == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }

            _CurSortCol = column;
            _CurAdorner = new SortAdorner(_CurSortCol, newDir);
            AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
            dataView.SortDescriptions.Add(new SortDescription(sortBy, newDir));

            // Rows with equal primary keys are ordered by Sender ascending, unless Sender is
            // already the primary key.
            if (sortBy != "Sender")
                dataView.SortDescriptions.Add(new SortDescription("Sender", ListSortDirection.Ascending));
            dataView.Refresh();
        }

        private void ColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e) {

        }

        private void ColumnHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

        }

        /// <summary>
        /// Deletes the ticked messages after a Yes/No confirmation; it does nothing if no list is
        /// bound or nothing is ticked.
        /// </summary>
        private void delB_Click(object sender, RoutedEventArgs e) {
            if (this.list.ItemsSource == null)
                return;

            List<string> ids = new List<string>();
            foreach (SimpleMailData smd in this.list.ItemsSource) {
                if (smd.Checked)
                    ids.Add(smd.ID);
            }

            if (ids.Count == 0)
                return;

            if (MessageBox.Show(Texts.Get("sure_delete"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            // ac_EmailDeleted does not set IsEnabled; it only reports an error and raises
            // InitCalled.
            this.IsEnabled = false;
            ac.StartDelete(ids);
            if (InitCalled != null)
                InitCalled();
        }

        void ac_EmailDeleted(AccountController ac, Exception exc) {
            if (ac == this.ac) {
                if (exc != null)
                    MessageBox.Show(exc.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                if (InitCalled != null)
                    InitCalled();
            }
        }

        /// <summary>
        /// Starts downloading the selected message's body; the result arrives in ac_BodyDownloaded.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (InitCalled != null)
                InitCalled();

            if (this.list.SelectedItem == null)
                return;
            ac.StartRead((this.list.SelectedItem as SimpleMailData).ID);
            this.IsEnabled = false;
        }

        void ac_BodyDownloaded(AccountController ac, SimpleMailData smd, Exception exc) {
            if (ac == this.ac) {
                // Enabled before any check, so an error or an empty result still leaves the
                // control usable.
                this.IsEnabled = true;

                if (exc != null)
                    MessageBox.Show(exc.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

                if (smd == null)
                    return;

                // Plain text skips all the HTML fixes below and goes to the viewer unchanged.
                string body = smd.bodyIsHtml ? smd.bodyHtml : smd.bodyText;
                if (body == null) {
                    return;
                }

                // Matching is case-insensitive through ToLower. A fragment with neither "<html"
                // nor "<body" gets a full document around it, and one with a body but no "<html"
                // gets the html and head parts around it; both wrappers already contain the
                // charset tag.
                if (smd.bodyIsHtml && body.ToLower().IndexOf("<html") == -1 && body.ToLower().IndexOf("<body") == -1) {
                    body = "<!DOCTYPE html><html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta charset=\"utf-8\" /></head><body>" +
                        body + "</body></html>";
                } else if (smd.bodyIsHtml && body.ToLower().IndexOf("<html") == -1) {
                    body = "<!DOCTYPE html><html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta charset=\"utf-8\" /></head>" +
                        body + "</html>";
                }

                // Any HTML that reaches this point contains "<html", so the fallback search below
                // always finds it.
                if (smd.bodyIsHtml && body.ToLower().IndexOf("<meta charset") == -1) {
                    // meta tag insert
                    var i = body.ToLower().IndexOf("<head");
                    if (i == -1) {
                        i = body.ToLower().IndexOf("<html");
                        for (int j = i + 1; j < body.Length; j++) {
                            if (body[j] == '>') {
                                body = body.Insert(j + 1, "<head><meta charset=\"utf-8\" /></head>");
                                break;
                            }
                        }
                    } else {
                        for (int j = i + 1; j < body.Length; j++) {
                            if (body[j] == '>') {
                                body = body.Insert(j + 1, "<meta charset=\"utf-8\" />");
                                break;
                            }
                        }
                    }
                }

                // An empty plain-text body opens no viewer.
                if (body == "")
                    return;

                if (InitCalled != null)
                    InitCalled();
                // ShowDialog blocks until the viewer closes, so InitCalled is raised once before
                // and once after it.
                htmlViewer.SetText(body);
                htmlViewer.ShowDialog();
                if (InitCalled != null)
                    InitCalled();
            }
        }

        /// <summary>
        /// Completion of StartSeen: re-enables the control and reports any error.
        /// </summary>
        void ac_Seen(AccountController ac, Exception exc) {
            if (ac == this.ac) {
                this.IsEnabled = true;
                if (exc != null)
                    MessageBox.Show(exc.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void errorListB_Click(object sender, RoutedEventArgs e) {
            if (InitCalled != null)
                InitCalled();

            if (this.ac == null)
                return;
            // Sort and Reverse work in place on the List returned by ErrorList, leaving it in the
            // reverse of the comparer's order.
            List<ErrorStruct> l = this.ac.ErrorList;
            l.Sort(new ErrorStruct.ErrorStructComparer());
            l.Reverse();

            ErrorListWindow elw = new ErrorListWindow();
            elw.Init(l);
            elw.ShowDialog();
            elw = null;
        }

        /// <summary>
        /// Opens the server link with the system's default handler; setting Handled keeps the
        /// Hyperlink from navigating on its own.
        /// </summary>
        private void serverHL_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            if (serverHL.NavigateUri != null && serverHL.NavigateUri.AbsoluteUri != "")
                System.Diagnostics.Process.Start(serverHL.NavigateUri.AbsoluteUri);
            e.Handled = true;
            if (InitCalled != null)
                InitCalled();
        }

        private void list_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (InitCalled != null)
                InitCalled();
        }

        /// <summary>
        /// Selects items just as delete does, but without confirmation; ac_Seen enables the control
        /// again.
        /// </summary>
        private void seenB_Click(object sender, RoutedEventArgs e) {
            if (this.list.ItemsSource == null)
                return;

            List<string> ids = new List<string>();
            foreach (SimpleMailData smd in this.list.ItemsSource) {
                if (smd.Checked)
                    ids.Add(smd.ID);
            }

            if (ids.Count == 0)
                return;

            this.IsEnabled = false;
            ac.StartSeen(ids);
            if (InitCalled != null)
                InitCalled();
        }
    }
}
