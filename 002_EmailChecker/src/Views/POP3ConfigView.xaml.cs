/*
 * Edits one POP3 account record passed in through Init and writes the form values back into that
 * data field when save is pressed. Besides the connection and checking settings it edits
 * frissebbÓra, shown in newTB with an hour label. The view only sets the public saved or deleted
 * flag and raises Closed; the subscriber acts on the record. Host box events run HostChanged,
 * which fills in the port and SSL setting for the listed hosts. The init flag keeps HostChanged
 * from overriding the stored values while Init loads them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using EmailChecker.Models;

namespace EmailChecker.Views
{
    /// <summary>
    /// Interaction logic for POP3ConfigView.xaml
    /// </summary>
    public partial class POP3ConfigView : UserControl
    {
        public delegate void ClosedEvent(object sender);
        public event ClosedEvent Closed;

        /// <summary>
        /// Set to true by saveB_Click just before Closed is raised.
        /// </summary>
        public bool saved;
        public bool deleted;

        /// <summary>
        /// True for an account being created. It hides the delete button and lets any unlisted host
        /// reset the port and SSL setting.
        /// </summary>
        bool isNew;
        /// <summary>
        /// True only while Init fills the controls, so HostChanged ignores the events that fill
        /// raises.
        /// </summary>
        bool init;
        /// <summary>
        /// The host text seen by the previous HostChanged call, or the stored host after Init.
        /// </summary>
        string lastHost;
        Beállítások.POP3Adat data;

        public POP3ConfigView()
        {
            InitializeComponent();

            this.credExp.Header = Texts.Get("imapsettings_credentials");
            this.hostL.Text = Texts.Get("imapsettings_host");
            this.portL.Text = Texts.Get("imapsettings_port");
            this.userL.Text = Texts.Get("imapsettings_username");
            this.passwL.Text = Texts.Get("imapsettings_password");
            this.commonExp.Header = Texts.Get("imapsettings_other");
            this.intervalL.Text = Texts.Get("imapsettings_checking_interval");
            this.secL.Text = Texts.Get("imapsettings_sec");
            this.activeL.Text = Texts.Get("imapsettings_active");
            this.saveB.Content = Texts.Get("imapsettings_save");
            this.delB.Content = Texts.Get("imapsettings_delete");
            this.newL.Text = Texts.Get("pop3settings_newer");
            this.hourL.Text = Texts.Get("pop3settings_hours");
            // Two hosts are always listed, and three more only when Statics.languageMode is "hu".
            // Every entry has a matching branch in HostChanged.
            this.hostCB.Items.Add("pop.gmail.com");
            if(Statics.languageMode == "hu")
            {
                this.hostCB.Items.Add("pop3.citromail.hu");
                this.hostCB.Items.Add("freemail.hu");
                this.hostCB.Items.Add("pop3.indamail.hu");
            }
            this.hostCB.Items.Add("plus.pop.mail.yahoo.com");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Full select at gain of focus
            foreach (TextBox tb in Common.Controls.FindVisualChildren<TextBox>(this))
            {
                tb.GotFocus += delegate(object s, RoutedEventArgs re)
                {
                    (s as TextBox).SelectAll();
                    re.Handled = true;
                };
            }
            // Any exception from focusing is swallowed, so loading the view continues.
            try
            {
                this.hostCB.Focus();
            }
            catch { }
        }

        public void Init(Beállítások.POP3Adat data, bool isNew = false)
        {
            // Setting init first keeps HostChanged from reacting to the programmatic Text changes
            // below.
            init = true;
            this.data = data;
            this.isNew = isNew;
            this.hostCB.Text = data.szerver;
            this.lastHost = data.szerver;
            this.portTB.Text = data.port.ToString();
            this.sslCB.IsChecked = data.ssl;
            this.userTB.Text = data.felh;
            this.pwdTB.Password = data.jelszó;
            this.intervalTB.Text = data.intervalSec.ToString();
            this.activeCB.IsChecked = data.aktív;
            // frissebbÓra is shown as plain text and parsed back in saveB_Click.
            this.newTB.Text = data.frissebbÓra.ToString();
            // A new account has nothing to delete, so its delete button is collapsed.
            if (isNew)
            {
                this.delB.Visibility = Visibility.Collapsed;
            }
            init = false;
        }

        private void saveB_Click(object sender, RoutedEventArgs e)
        {
            // The host is stored exactly as typed, without being checked against the list.
            data.szerver = hostCB.Text;
            int num = 0;
            // A port that does not parse falls back to 110; for example, an empty box stores 110.
            if (!int.TryParse(portTB.Text, out num))
            {
                num = 110;
            }
            data.port = num;
            // IsChecked.Value requires the check box not to be in its null third state.
            data.ssl = this.sslCB.IsChecked.Value;
            data.felh = userTB.Text;
            data.jelszó = pwdTB.Password;
            num = 0;
            // An interval that does not parse falls back to 300 seconds. Any value that parses as
            // an int, including 0 or a negative number, is kept.
            if (!int.TryParse(intervalTB.Text, out num))
            {
                num = 300;
            }
            data.intervalSec = num;
            data.aktív = activeCB.IsChecked.Value;
            num = 0;
            // The frissebbÓra value falls back to 3 when newTB does not parse; for example, "2.5"
            // fails int parsing and stores 3.
            if (!int.TryParse(newTB.Text, out num))
            {
                num = 3;
            }
            data.frissebbÓra = num;

            this.saved = true;
            // Closed is invoked without a null check, so a handler must be subscribed before save
            // is pressed.
            this.Closed(this);
        }

        private void delB_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes leaves the record and the flags unchanged.
            if (MessageBox.Show(Texts.Get("sure_delete"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // Nothing is removed here; the deletion is only flagged for the Closed subscriber.
            this.deleted = true;
            this.Closed(this);
        }

        private void HostChanged()
        {
            if (init) return;

            // The two hosts listed for every language both set port 995 with SSL on. The three
            // extra hosts set 110 with SSL off.
            if (hostCB.Text == "pop.gmail.com")
            {
                this.portTB.Text = "995";
                this.sslCB.IsChecked = true;
            }
            else if(hostCB.Text == "plus.pop.mail.yahoo.com")
            {
                this.portTB.Text = "995";
                this.sslCB.IsChecked = true;
            }
            else if (hostCB.Text == "pop3.citromail.hu")
            {
                this.portTB.Text = "110";
                this.sslCB.IsChecked = false;
            }
            else if (hostCB.Text == "freemail.hu")
            {
                this.portTB.Text = "110";
                this.sslCB.IsChecked = false;
            }
            else if (hostCB.Text == "pop3.indamail.hu")
            {
                this.portTB.Text = "110";
                this.sslCB.IsChecked = false;
            }
            else if (isNew || hostCB.Items.Contains(lastHost))
            {
                // Only a new account or one leaving a listed host gets the plain defaults; an
                // edited account's own host keeps its stored port and SSL setting.
                this.portTB.Text = "110";
                this.sslCB.IsChecked = false;
            }
            // This is stored on every call. After the user leaves a listed host, later keystrokes
            // on an unlisted host keep the port and SSL values the user typed, unless the account
            // is new.
            lastHost = hostCB.Text;
        }

        private void hostCB_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Mouse, keyboard and drop-down events all lead here, and a repeated call with the
            // same text reapplies the same values.
            HostChanged();
        }

        private void hostCB_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            HostChanged();
        }

        private void hostCB_DropDownClosed(object sender, EventArgs e)
        {
            HostChanged();
        }
    }
}
