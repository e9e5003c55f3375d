using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Checks a remote page for a newer release on a background thread and reports the result
    /// through VersionCheckFinished, raised on that worker thread.
    /// </summary>
    public class Version
    {
        private Thread thr;
        private bool ok, newVer;
        public delegate void VersionCheckFinishedEvent(bool ok, bool newver, string ver);
        public event VersionCheckFinishedEvent VersionCheckFinished;
        private string ver = "";
        public static string CurrentVersion
        {
            get
            {
                System.Version vsn = Assembly.GetExecutingAssembly().GetName().Version;
                return vsn.Major.ToString()+"."+vsn.Minor.ToString()+"."+vsn.Build.ToString();
            }
        }
        public Version()
        {
            // The thread is created once, so StartChecking may be called only once per instance; a
            // second Start throws.
            thr = new Thread(new ThreadStart(CheckNewVersion));
        }
        public void StartChecking()
        {
            thr.Start();
        }
        protected void CheckNewVersion()
        {
            // If the page or its embedded link is fetched but no version tag is found, ver still
            // holds that page text when the event fires.
            ver = "";
            System.Net.WebClient wc = new System.Net.WebClient();
            try
            {
                wc.Headers["Referer"] = "http://updates.example/";
                ver = wc.DownloadString("http://updates.example/verzio.html");
                if (ver.IndexOf("<verzioo>") == -1) //nem közvetlenül a verziót tartalmazó oldal jött vissza, ezért a benne lévő linket követi
                {
                    Regex regex = new Regex("<a .*?href=\"(.*?)\"");
                    Match m = regex.Match(ver);
                    if (!m.Success) throw new Exception("");
                    ver = wc.DownloadString(m.Groups[1].Value);
                    if (ver.IndexOf("<verzioo>") == -1) throw new Exception("");
                }
                Regex rx = new Regex("<verzioo>(.*?)</verzioo>");
                Match match = rx.Match(ver);
                if (!match.Success) throw new Exception("");
                ver = match.Groups[1].Value;
                string[] ujverzio = ver.Split('.');
                if (ujverzio == null || ujverzio.Length == 0) throw new Exception(""); //itt valami hiba folytán nem sikerült kiértékelni a versionszámot
                ok = true;
                string[] jelenlegiverzio = CurrentVersion.Split('.');
                // Parts are compared left to right; the first part that differs decides, so
                // online 1.5.0 against current 2.0.1 is older because 1 < 2.
                for (int i = 0; i < ujverzio.Length && i < jelenlegiverzio.Length; i++)
                {
                    if (int.Parse(ujverzio[i]) > int.Parse(jelenlegiverzio[i]))
                    {
                        newVer = true;
                        // The "xxx" message marks a successful find, so the catch below keeps ok
                        // true for it; any other exception, including a non-numeric part in
                        // int.Parse, sets ok to false.
                        throw new Exception("xxx"); //talált újabb versiót, ezért nem folytatta tovább az iterációt
                    }
                    if (int.Parse(ujverzio[i]) < int.Parse(jelenlegiverzio[i])) throw new Exception("xxx"); //régebbi verzió, nem újabb
                }
                if (ujverzio.Length > jelenlegiverzio.Length) //pl. ha a jelenlegi verzió: 2.0.1 és az online verzió: 2.0.1.1, akkor a ciklus nem talál nagyobb tagot, de az online verzió több tagból áll, ezért újabbnak számít
                {
                    newVer = true;
                    throw new Exception("xxx");
                }
            }
            catch (Exception e)
            {
                if (e.Message != "xxx") ok = false;
            }
            finally
            {
                wc.Dispose();
                wc = null;
            }
            // Fires on the worker thread, so UI handlers must marshal back themselves.
            if (VersionCheckFinished != null) VersionCheckFinished(ok, newVer, ver);
        }
    }
}
