/*
 * Lets the user edit application-wide settings kept in the presenter's beállítások object: the
 * autostart flag, the close-behaviour index and an optional password. Init must run before either
 * button is clicked, because it stores the ApplicationPresenter that both click handlers read and
 * write. Deleting the password changes beállítások at once, but only saveB_Click calls SaveConfig.
 * saveB_Click writes the close behaviour, the autostart flag and any new password, saves, and then
 * raises Closed so the host can take the view away.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Common;
using EmailChecker.Presenters;
using EmailChecker.Models;

namespace EmailChecker.Views
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    public partial class ConfigView : UserControl
    {
        /// <summary>
        /// Raised with no arguments after a successful save; a failed save never raises it.
        /// </summary>
        public delegate void ClosedEvent();
        public event ClosedEvent Closed;

        /// <summary>
        /// Set by Init and null until then, so the click handlers depend on Init having been called
        /// first.
        /// </summary>
        ApplicationPresenter app;

        public ConfigView()
        {
            InitializeComponent();

            // Every caption is looked up by key through Texts.Get, so the view has no fixed
            // display text of its own.
            this.autostartL.Text = Texts.Get("config_autostart");
            this.closeL.Text = Texts.Get("config_close");
            this.currpwdL.Text = Texts.Get("config_currpwd");
            this.newpwdL.Text = Texts.Get("config_newpwd");
            this.newpwd2L.Text = Texts.Get("config_newpwd2");
            this.delpwdB.Content = Texts.Get("config_delpwd");
            this.saveB.Content = Texts.Get("config_save");
            this.commonExp.Header = Texts.Get("config_common");
            this.passwExp.Header = Texts.Get("config_password");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached on Loaded because FindVisualChildren walks the visual tree
            // of controls that are already in place.
            foreach (TextBox tb in Common.Controls.FindVisualChildren<TextBox>(this))
            {
                tb.GotFocus += delegate(object s, RoutedEventArgs re)
                {
                    (s as TextBox).SelectAll();
                    // Marking the event handled stops GotFocus from travelling further once the
                    // text is selected.
                    re.Handled = true;
                };
            }
            // PasswordBox is not a TextBox, so it needs its own pass to get the same select-all
            // behaviour.
            foreach (PasswordBox pb in Common.Controls.FindVisualChildren<PasswordBox>(this))
            {
                pb.GotFocus += delegate(object s, RoutedEventArgs re)
                {
                    (s as PasswordBox).SelectAll();
                    re.Handled = true;
                };
            }
        }

        public void Init(ApplicationPresenter app)
        {
            this.app = app;
            this.autostartCB.IsChecked = app.beállítások.autostart;
            // The list is cleared first so that repeated Init calls do not add the entries twice.
            // The order of the three entries gives the stored index its meaning: 0 ask, 1 exit, 2
            // minimize.
            this.closeCB.Items.Clear();
            this.closeCB.Items.Add(Texts.Get("config_ask"));
            this.closeCB.Items.Add(Texts.Get("config_exit"));
            this.closeCB.Items.Add(Texts.Get("config_minimize"));
            // bezárásViselkedés is used directly as the index, so it selects one of the entries
            // only for values 0 to 2.
            this.closeCB.SelectedIndex = app.beállítások.bezárásViselkedés;
            // An empty stored password means none is set, so there is nothing to delete.
            this.delpwdB.IsEnabled = app.beállítások.jelszó != "";
        }

        private void delpwdB_Click(object sender, RoutedEventArgs e)
        {
            // When a password is set, the typed current password, passed through
            // Titkosító.CalculateSHA1 with UTF-8, must equal the stored value. With no password
            // set the check is skipped.
            if(app.beállítások.jelszó != "" && app.beállítások.jelszó != Titkosító.CalculateSHA1(currpwdTB.Password, System.Text.Encoding.UTF8))
            {
                MessageBox.Show(Texts.Get("config_currpwdproblem"), Texts.Get("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // This clears the password in memory only; it reaches storage when saveB_Click later
            // calls SaveConfig.
            app.beállítások.jelszó = "";
            currpwdTB.Password = "";
            newpwdTB.Password = "";
            newpwd2TB.Password = "";
            newpwdTB.IsEnabled = false;
            newpwd2TB.IsEnabled = false;
            delpwdB.IsEnabled = false;
        }

        private void saveB_Click(object sender, RoutedEventArgs e)
        {
            // A filled current-password box requires both new-password boxes. The check runs
            // before the wait cursor is set, so its early return needs no cursor reset.
            if(currpwdTB.Password != "")
            {
                if(newpwdTB.Password == "" || newpwd2TB.Password == "")
                {
                    MessageBox.Show(Texts.Get("config_nonewpwd"), Texts.Get("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // An override cursor stays until it is set back to null, so both the success path and
            // the catch block reset it.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                // The password change runs only if either new box has text. For example, with no
                // stored password, an empty current box and "a" typed in both new boxes, both
                // checks pass and the CalculateSHA1 result of "a" is stored.
                if(newpwdTB.Password != "" || newpwd2TB.Password != "")
                {
                    if (app.beállítások.jelszó != "" && app.beállítások.jelszó != Titkosító.CalculateSHA1(currpwdTB.Password, System.Text.Encoding.UTF8))
                    {
                        // Validation failures are thrown so that the single catch block resets the
                        // cursor and shows the message.
                        throw new Exception(Texts.Get("config_currpwdproblem"));
                    }
                    if (newpwdTB.Password != newpwd2TB.Password)
                    {
                        throw new Exception(Texts.Get("config_newpwdmismatch"));
                    }
                    app.beállítások.jelszó = Titkosító.CalculateSHA1(newpwdTB.Password, System.Text.Encoding.UTF8);
                }
                // The index from the three entries is stored as a short.
                app.beállítások.bezárásViselkedés = (short) closeCB.SelectedIndex;
                app.beállítások.autostart = autostartCB.IsChecked.Value;
                // SaveConfig runs before Closed. If it throws, the catch block reports the error
                // and the view stays open.
                app.SaveConfig();
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (Closed != null)
                {
                    Closed();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message, Texts.Get("error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
