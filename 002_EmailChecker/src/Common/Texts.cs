using System.Collections.Generic;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// The program's texts in Hungarian and English. Hungarian is used under a Hungarian UI
    /// culture, English otherwise (the same rule as Statics.languageMode, which is not read here).
    /// </summary>
    public class Texts
    {
        /// <summary>
        /// The culture is read once, when the type is first used, so changing CurrentUICulture
        /// later does not switch the language of Get.
        /// </summary>
        private static readonly bool hu = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "hu";

        /// <summary>
        /// Each value holds the Hungarian text at index 0 and the English text at index 1. An entry
        /// needs both, because an array of one element makes Get throw under a non-Hungarian
        /// culture. Keys are matched case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, string[]> texts = new Dictionary<string, string[]>
        {
            { "appname", new[] { "EmailChecker", "EmailChecker" } },
            { "about_author", new[] { "Szerző:", "Author:" } },
            { "about_sources", new[] { "Felhasznált források", "Used sources" } },
            { "about_version", new[] { "Verzió:", "Version:" } },
            { "about_webpage", new[] { "Weboldal:", "Web page:" } },
            { "acontroller_cancelrefresh", new[] { "Ellenőrzés megszakítása", "Cancel checking" } },
            { "acontroller_edit", new[] { "Fiók szerkesztése", "Edit account" } },
            { "acontroller_number", new[] { "Új levelek", "New mails" } },
            { "acontroller_refresh", new[] { "Ellenőrzés most", "Check now" } },
            { "acontroller_watch", new[] { "Levelek megtekintése", "Show mails" } },
            { "acontrollerlist_add", new[] { "IMAP fiók hozzáadása", "Add IMAP account" } },
            { "acontrollerlist_add2", new[] { "POP3 fiók hozzáadása", "Add POP3 account" } },
            { "acontrollerlist_about", new[] { "Névjegy", "About" } },
            { "acontrollerlist_config", new[] { "Beállítások", "Settings" } },
            { "acontrollerlist_imap_config", new[] { "IMAP fiók beállításai", "IMAP account settings" } },
            { "acontrollerlist_lock", new[] { "Zárolás", "Lock" } },
            { "acontrollerlist_pop3_config", new[] { "POP3 fiók beállításai", "POP3 account settings" } },
            { "adver_text", new[] { "Az EmailChecker ingyenes, a hirdetések tartják fenn.", "EmailChecker is free, supported by advertisements." } },
            { "adver_text2", new[] { "Hirdessen itt!", "Advertise here!" } },
            { "cancel", new[] { "Mégse", "Cancel" } },
            { "close_dontask", new[] { "Ne kérdezze többet", "Don't ask again" } },
            { "close_minimize", new[] { "Kis méretre", "Minimize" } },
            { "close_quit", new[] { "Kilépés", "Quit" } },
            { "close_title", new[] { "Bezárás", "Close" } },
            { "computerDifferent", new[] { "A beállítások egy másik számítógéphez vagy felhasználóhoz tartoznak.", "The settings belong to another computer or user." } },
            { "config_ask", new[] { "Kérdezzen", "Ask" } },
            { "config_autostart", new[] { "Indítás a Windows-zal", "Start with Windows" } },
            { "config_close", new[] { "Bezáráskor", "On close" } },
            { "config_common", new[] { "Általános", "General" } },
            { "config_currpwd", new[] { "Jelenlegi jelszó", "Current password" } },
            { "config_currpwdproblem", new[] { "A jelenlegi jelszó hibás.", "The current password is wrong." } },
            { "config_delpwd", new[] { "Jelszó törlése", "Delete password" } },
            { "config_exit", new[] { "Kilépés", "Quit" } },
            { "config_minimize", new[] { "Kis méretre", "Minimize" } },
            { "config_newpwd", new[] { "Új jelszó", "New password" } },
            { "config_newpwd2", new[] { "Új jelszó újra", "New password again" } },
            { "config_newpwdmismatch", new[] { "A két új jelszó nem egyezik.", "The two new passwords differ." } },
            { "config_nonewpwd", new[] { "Adja meg az új jelszót kétszer.", "Enter the new password twice." } },
            { "config_password", new[] { "Jelszó", "Password" } },
            { "config_save", new[] { "Mentés", "Save" } },
            { "emaillist_delete", new[] { "Kijelöltek törlése", "Delete checked" } },
            { "emaillist_errorlist", new[] { "Hibalista", "Error list" } },
            { "emaillist_preview", new[] { "Levél megtekintése", "Show mail" } },
            { "emaillist_seen", new[] { "Kijelöltek olvasottnak", "Mark checked read" } },
            { "emaillist_sender", new[] { "Feladó", "Sender" } },
            { "emaillist_subject", new[] { "Tárgy", "Subject" } },
            { "emaillist_time", new[] { "Idő", "Time" } },
            { "error", new[] { "Hiba", "Error" } },
            { "error_bodydownload", new[] { "Levéltörzs letöltése", "Body download" } },
            { "error_delete", new[] { "Törlés", "Delete" } },
            { "error_list", new[] { "Hibalista", "Error list" } },
            { "error_listdownload", new[] { "Levéllista letöltése", "List download" } },
            { "error_seen", new[] { "Olvasottnak jelölés", "Mark read" } },
            { "error_time", new[] { "Idő", "Time" } },
            { "error_type", new[] { "Típus", "Type" } },
            { "exc_not_exist", new[] { "A levél már nem létezik a szerveren.", "The mail no longer exists on the server." } },
            { "imapsettings_active", new[] { "Aktív", "Active" } },
            { "imapsettings_checking_interval", new[] { "Ellenőrzés gyakorisága", "Checking interval" } },
            { "imapsettings_credentials", new[] { "Belépési adatok", "Credentials" } },
            { "imapsettings_delete", new[] { "Törlés", "Delete" } },
            { "imapsettings_host", new[] { "Szerver", "Server" } },
            { "imapsettings_other", new[] { "Egyéb", "Other" } },
            { "imapsettings_password", new[] { "Jelszó", "Password" } },
            { "imapsettings_port", new[] { "Port", "Port" } },
            { "imapsettings_save", new[] { "Mentés", "Save" } },
            { "imapsettings_sec", new[] { "mp", "sec" } },
            { "imapsettings_username", new[] { "Felhasználónév", "User name" } },
            { "new_version", new[] { "Új verzió érhető el. Letölti most?", "A new version is available. Download it now?" } },
            { "ok", new[] { "OK", "OK" } },
            { "pop3settings_hours", new[] { "óránál", "hours" } },
            { "pop3settings_newer", new[] { "Csak az újabbak, mint", "Only newer than" } },
            { "pwd_password", new[] { "Jelszó:", "Password:" } },
            { "pwd_title", new[] { "EmailChecker zárolva", "EmailChecker locked" } },
            { "quit", new[] { "Kilépés", "Quit" } },
            { "sure_delete", new[] { "Biztosan törli?", "Are you sure you want to delete?" } },
        };

        /// <summary>
        /// An unknown key throws KeyNotFoundException and a null key throws ArgumentNullException.
        /// There is no fallback text, so every key a caller uses must be listed above.
        /// </summary>
        public static string Get(string key)
        {
            // For example, under "hu-HU" Get("ok") reads index 0; under "en-US" or "de-DE" it
            // reads index 1.
            return texts[key][hu ? 0 : 1];
        }
    }
}
