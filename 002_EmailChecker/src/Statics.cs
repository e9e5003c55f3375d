using System;
using System.Globalization;
using EmailChecker.Presenters;
using EmailChecker.UserControls;

namespace EmailChecker
{
    /// <summary>
    /// The program-wide objects, set by MainWindow when it is created.
    /// </summary>
    public class Statics
    {
        public static ApplicationPresenter app;
        public static MainWindow mainWin;
        public static EmailList emailList;
        /// <summary>
        /// "hu" under a Hungarian UI culture, else "en".
        /// </summary>
        public static string languageMode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "hu" ? "hu" : "en";
        /// <summary>
        /// The program's folder, ending in a separator.
        /// </summary>
        public static string appDir = AppDomain.CurrentDomain.BaseDirectory;
    }
}
