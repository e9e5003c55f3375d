using System;

namespace EmailChecker.Models
{
    public class Reklámkezelő
    {
        public delegate void AdvertisementDownloadFinishedEvent(Reklám reklám);
        private System.Threading.Thread thr;
        public event AdvertisementDownloadFinishedEvent AdvertisementDownloadFinished;
        /// <summary>
        /// Segédszál indítása
        /// </summary>
        public void StartDownload()
        {
            // Download runs on this new thread, so AdvertisementDownloadFinished is raised on it
            // and not on the caller's thread; UI handlers must marshal back themselves.
            thr = new System.Threading.Thread(Download);
            thr.Start();
        }
        /// <summary>
        /// Letölti a reklámokat
        /// </summary>
        protected void Download()
        {
            Reklám rek = AktReklám();
            if (AdvertisementDownloadFinished != null)
                AdvertisementDownloadFinished(rek);
        }

        /// <summary>
        /// Visszaadja az aktuális reklám adatait
        /// </summary>
        /// <returns>Az aktuális reklám adatai, vagy az alapértelmezett reklám, ha nincs aktuális reklám</returns>
        protected Reklám AktReklám()
        {
            Reklám rv = null;
            string s, mags;
            int mag;
            DateTime dt;
            try
            {
                s = Letölt(); //XML doksi
                DateTime ma = DateTime.Now;
                // The time of day is dropped so the equality with the date-only ParseDT result can
                // hold.
                dt = new DateTime(ma.Year, DateTime.Now.Month, DateTime.Now.Day); //A mai nap

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched.
                doc.XmlResolver = null;
                doc.LoadXml(s);

                /*Mindegyik nodera meghívjuk a dátum lekérést és ha a mai nap akkor kiszedjük az adatokat és visszaküldjük*/
                foreach (System.Xml.XmlNode node in doc.SelectNodes("xml/reklam"))
                {
                    System.Xml.XmlNode adat = node.SelectSingleNode("datum");
                    // Only the first node dated today is used. A missing child element or a bad
                    // date throws and ends the whole search.
                    if (ParseDT(adat.InnerText) == dt)
                    {
                        Reklám r = new Reklám();

                        r.id = node.SelectSingleNode("id").InnerText;
                        r.kép = node.SelectSingleNode("kep").InnerText;
                        r.útvonal = node.SelectSingleNode("utvonal").InnerText;
                        r.dátum = ParseDT(adat.InnerText);
                        mags = node.SelectSingleNode("mag").InnerText;

                        // The height is set only for a positive integer, e.g. 60 becomes 64;
                        // otherwise it keeps its default.
                        if (int.TryParse(mags, out mag))
                            if (mag > 0)
                                r.magasság = mag + 4; //A WebBrowser egy kicsit nagyobbra teszi a reklámot, mint a valós :S

                        return r;
                    }
                }
            }
            catch
            { rv = null; }

            //Ha nincs reklám, alapértelmezett reklám
            if (rv == null)
            {
                rv = new Reklám();
                rv.id = "0";
                rv.kép = "file://" + Statics.appDir +
                    @"Images\"+(Statics.languageMode == "hu" ? "reklam.gif" : "reklam_en.gif");
                rv.útvonal = Statics.languageMode == "hu" ?
                    "http://ads.example/hirdessen.php" :
                    "http://ads.example/hirdessen_en.php";
                rv.dátum = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                rv.magasság = 0;
            }

            return rv;
        }

        /// <summary>
        /// Szétszedi a dátum szövegét
        /// </summary>
        /// <param name="dtstr"></param>
        /// <returns></returns>
        private DateTime ParseDT(string dtstr)
        {
            // Reads the year from characters 0-3, the month from 6-7 and the day from 10-11;
            // shorter or non-numeric text throws, which AktReklám turns into the default ad.
            return new DateTime(
                int.Parse(dtstr.Substring(0, 4)),
                int.Parse(dtstr.Substring(6, 2)),
                int.Parse(dtstr.Substring(10, 2)));
        }

        /// <summary>
        /// Lekéri a doksit a webről.
        /// </summary>
        /// <returns></returns>
        private string Letölt()
        {
            string baseA = "http://ads.example/reklam/reklam" + (Statics.languageMode == "hu" ? "" : "_en") +
                ".php"; //Alapértelmezett adat
            System.Net.WebClient wc = new System.Net.WebClient();
            wc.Headers["Referer"] = "http://ads.example/";
            string rv = wc.DownloadString(baseA);
            // Without "<xml>" the first anchor's href is followed exactly once; a second miss
            // gives up.
            if (rv.IndexOf("<xml>") == -1)
            {
                //Nem ide irányít
                System.Text.RegularExpressions.Regex r1 = new System.Text.RegularExpressions.Regex("<a .*?href=\"(.*?)\"");
                System.Text.RegularExpressions.Match m1 = r1.Match(rv);
                if (!m1.Success) return ""; //Semmi nem volt...
                rv = wc.DownloadString(m1.Groups[1].Value); //Erre mentünk
                if (rv.IndexOf("<xml>") == -1) return ""; //Gáz van...
            }
            wc.Dispose(); wc = null; //Elengedjük
            //Kitoljuk a BODY-t
            rv = rv.Replace("\r", "").Replace("\n", ""); //Kiszedjük a sortöréseket
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("<body>(.*?)</body>");
            System.Text.RegularExpressions.Match m = r.Match(rv);
            if (!m.Success) return ""; //Semmi nem volt...
            rv = m.Groups[1].Value;
            return rv;
        }
    }
}
