using System;
using System.IO;
using System.Text;
using Common;
using EmailChecker.Models;

namespace EmailChecker.Presenters
{
    /// <summary>
    /// Holds the user's settings and the actions on the whole program.
    /// </summary>
    public class ApplicationPresenter
    {
        public delegate void LockEvent();
        public event LockEvent Lock;

        public Beállítások beállítások = new Beállítások();
        /// <summary>
        /// One settings file per user, in the user's application data folder.
        /// </summary>
        private string beállításMappa = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EmailChecker");

        public ApplicationPresenter()
        {
            try
            {
                beállítások.Beolvas(Path.Combine(beállításMappa, "beallitasok.dat"));
            }
            catch (Exception ex)
            {
                // Windows Forms' message box: this class must load where WPF can't (tests on Mono).
                System.Windows.Forms.MessageBox.Show(ex.Message, Texts.Get("error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public void SaveConfig()
        {
            Directory.CreateDirectory(beállításMappa);
            beállítások.Ment(Path.Combine(beállításMappa, "beallitasok.dat"));
        }

        public void LockRequired()
        {
            if (Lock != null) Lock();
        }

        /// <summary>
        /// True when the SHA-1 of text is the stored password, computed as ConfigView stores it.
        /// </summary>
        public bool PasswordOK(string text)
        {
            return Titkosító.CalculateSHA1(text, Encoding.UTF8) == beállítások.jelszó;
        }

        /// <summary>
        /// Stores the close behaviour chosen in the close dialog and saves the settings.
        /// </summary>
        public void SetClose(bool minimize, bool quit)
        {
            if (minimize)
                beállítások.bezárásViselkedés = Beállítások.BezárásViselkedés.KisMéret;
            else if (quit)
                beállítások.bezárásViselkedés = Beállítások.BezárásViselkedés.Kilép;
            SaveConfig();
        }

        public void Quit()
        {
            Statics.mainWin.Quit();
        }
    }
}
