/*
 * Holds the user's mail-account settings and saves them to a binary file whose text fields are
 * encrypted with Titkosító. POP3 and IMAP accounts live in two ArrayLists of HitelesítőAdat
 * subclasses, each identified by a guid that is generated whenever an empty one is given. Ment
 * writes the current layout and Beolvas reads it back, also accepting older 1.x layouts, so the
 * field order in the two methods must stay in step. Both methods also keep the autostart flag in
 * line with a value under the current user's Run registry key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Security.Principal;
using Common;

namespace EmailChecker.Models
{
    /// <summary>
    /// A felhasználói beállítások wrapper osztálya
    /// </summary>
    public class Beállítások
    {
        

        /// <summary>
        /// Passphrase that Titkosító uses for every field Ment encrypts, and for reading files
        /// whose version string does not start with "1.".
        /// </summary>
        private string p = "SETTINGS_KEY_PLACEHOLDER";

        public string verzió;
        public bool riasztás;
        public bool autostart;
        public string jelszó;
        public ArrayList POP3Adatok=new ArrayList();
        public ArrayList IMAPAdatok=new ArrayList();
        /// <summary>
        /// Default polling interval in seconds. Beolvas copies it into each loaded account whose
        /// intervalSec is 0, and sets it back to 900 when loading fails.
        /// </summary>
        public int checkSec = 900;
        public short bezárásViselkedés = BezárásViselkedés.NincsMegadva; //1-as érték kilépéshez, 2es kisméretre csökkentéshez
        
        /// <summary>
        /// Ment writes verzió as the file's first field. Beolvas reads account data only for "2.0"
        /// and the three 1.0.x values, so any other value here produces files whose contents it
        /// skips.
        /// </summary>
        public Beállítások()
        {
            //alapból ez az érték
            verzió = "2.0";
            jelszó = "";
        }
        /// <summary>
        /// Hozzáad a POP3 listához egy megadott felhasználót
        /// </summary>
        public void Hozzáad(POP3Adat pa)
        {
            // There is no duplicate check, so the same object can be added twice.
            POP3Adatok.Add(pa);
        }

        public POP3Adat HozzáadPOP3(bool aktív, int frissebbÓra, string POP3szerver, string POP3felh, string POP3jelszó, bool ssl, int port, int intervalSec)
        {
            // Because the guid is empty, the base constructor assigns a fresh Guid, so each call
            // creates an entry with its own identity.
            POP3Adat pa = new POP3Adat("",aktív, frissebbÓra, POP3szerver, POP3felh, POP3jelszó, ssl, port, intervalSec); POP3Adatok.Add(pa);
            return pa;
        }

        public IMAPAdat HozzáadIMAP(bool aktív, int frissebbÓra, bool csakOlvasatlanok, string IMAPszerver, string IMAPfelh, string IMAPjelszó, bool ssl, int port, int intervalSec)
        {
            // As in HozzáadPOP3, the empty guid is replaced by a new Guid.
            IMAPAdat ia = new IMAPAdat("", aktív, frissebbÓra, csakOlvasatlanok, IMAPszerver, IMAPfelh, IMAPjelszó, ssl, port, intervalSec); IMAPAdatok.Add(ia);
            return ia;
        }

        public void Töröl(POP3Adat pa)
        {
            // POP3Adat keeps reference equality, so this removes only this exact instance, and
            // only its first occurrence.
            POP3Adatok.Remove(pa);
        }

        public void Töröl(IMAPAdat pa)
        {
            // IMAPAdat overrides Equals to compare guids, so this removes the first IMAP entry
            // with the same guid, even if it is a different object.
            IMAPAdatok.Remove(pa);
        }

        public void TörölPOP3(string guid)
        {
            // The scan runs from the end and stops at the first match, so with duplicate guids
            // only the last matching entry is removed. An unknown guid leaves the list unchanged.
            for (int i = POP3Adatok.Count - 1; i >= 0; i--) { POP3Adat pa = (POP3Adat)POP3Adatok[i]; if (pa.guid == guid) { POP3Adatok.RemoveAt(i); break; } }
        }
        public void TörölIMAP(string guid)
        {
            // Same rule as TörölPOP3: only the last IMAP entry with this guid is removed.
            for (int i = IMAPAdatok.Count - 1; i >= 0; i--) { IMAPAdat pa = (IMAPAdat)IMAPAdatok[i]; if (pa.guid == guid) { IMAPAdatok.RemoveAt(i); break; } }
        }

        public void TörölIMAP(IMAPAdat data)
        {
            // Removes by guid, the same way as Töröl(IMAPAdat).
            IMAPAdatok.Remove(data);
        }

        /// <summary>
        /// Moves ezt so it sits directly before ezElé in the list of ezt's own kind, and returns
        /// whether anything moved. It works on a typed copy and then rewrites the matching
        /// ArrayList.
        /// </summary>
        public bool SorrendetMódosít(HitelesítőAdat ezt, HitelesítőAdat ezElé)
        {
            List<HitelesítőAdat> adatok = new List<HitelesítőAdat>();
            // The list is chosen by ezt's type alone. An ezElé of the other kind is not found, so
            // the method returns false.
            if (ezt is IMAPAdat)
            {
                foreach (IMAPAdat ua in IMAPAdatok) { adatok.Add(ua); }
            }
            else
            {
                foreach (POP3Adat ua in POP3Adatok) { adatok.Add(ua); }
            }
            int iezt = -1;
            int iezelé = -1;
            // Because the scan runs downward, each later match overwrites the earlier one, so a
            // repeated guid ends on its lowest index. The else keeps the two indexes apart: if ezt
            // and ezElé share a guid, iezelé stays -1 and the call returns false.
            for (int i = adatok.Count - 1; i >= 0; i--)
            {
                HitelesítőAdat ua = adatok[i];
                if (ua.guid == ezt.guid) iezt = i;
                else if (ua.guid == ezElé.guid) iezelé = i;
            }
            if (iezt == -1 || iezelé == -1) return false;
            // ezt already sits directly in front of ezElé, so there is nothing to do, and false
            // tells the caller that nothing changed.
            if (iezt + 1 == iezelé) return false;
            //itt ugrunk
            adatok.RemoveAt(iezt);
            // Removing ezt shifts every entry after it down by one, so ezElé's index is looked up
            // again. Example with A,B,C,D, moving A before C: iezt is 0 and iezelé is 2; after
            // removal B,C,D has C at 1, and inserting there gives B,A,C,D. Moving D before B
            // leaves B at 1 and gives A,D,B,C.
            for (int i = adatok.Count - 1; i >= 0; i--)
            {
                HitelesítőAdat ua = adatok[i];
                if (ua.guid == ezElé.guid) { iezelé = i; break; }
            }
            adatok.Insert(iezelé, ezt);
            if (ezt is IMAPAdat)
            {
                // Clearing and refilling replaces the order while keeping the same ArrayList
                // instance.
                IMAPAdatok.Clear(); foreach (HitelesítőAdat ua in adatok) { IMAPAdatok.Add(ua); }
            }
            else
            {
                POP3Adatok.Clear(); foreach (HitelesítőAdat ua in adatok) { POP3Adatok.Add(ua); }
            }
            return true;
        }

        /// <summary>
        /// Loads settings from beállításfájl. A missing file is not an error: the lists and fields
        /// keep their current values and only autostart is refreshed. Any failure while reading
        /// clears both account lists, resets the password and the interval, and rethrows.
        /// </summary>
        public void Beolvas(string beállításfájl)
        {
            FileStream fs1 = null;
            BinaryReader sw1 = null;
            try
            {
                if (File.Exists(beállításfájl))
                {
                    fs1 = new FileStream(beállításfájl, FileMode.Open, FileAccess.Read);
                    sw1 = new BinaryReader(fs1);
                    Titkosító t = new Titkosító();
                    // The first field is the version string Ment wrote. It selects both the
                    // passphrase and which fields follow.
                    string verzió = sw1.ReadString();
                    String azonosítópw = verzió.StartsWith("1.") ? "Veldano Levélleső" : p;
                    // Files from versions other than 1.x carry the BIOS serial and Windows user
                    // name of the machine that saved them. A mismatch throws the localized
                    // computerDifferent text, which ends in the catch below and resets the
                    // settings.
                    if (!verzió.StartsWith("1."))
                    {
                        if (t.Decrypt(sw1.ReadString(), azonosítópw, 256) != Win32.GetBIOSSerial()) throw new Exception(Texts.Get("computerDifferent"));
                        if (t.Decrypt(sw1.ReadString(), azonosítópw, 256) != WindowsIdentity.GetCurrent().Name) throw new Exception(Texts.Get("computerDifferent"));
                    }
                    // Only these four versions are parsed. Any other version string passes the
                    // machine check but reads no accounts, so the lists stay as they were.
                    if (verzió == "1.0" || verzió == "1.0.1" || verzió == "1.0.2" || verzió == "2.0")
                    {
                        // Clearing first stops accounts already held by this object from staying
                        // next to the file's entries.
                        this.POP3Adatok.Clear();
                        int darab = sw1.ReadInt32();
                        for (int i = 0; i < darab; i++)
                        {
                            // POP3Adat("") gets a fresh guid. It stays for 1.0.x files, which
                            // store none, and is overwritten by the stored guid otherwise.
                            POP3Adat pa = new POP3Adat(""); this.POP3Adatok.Add(pa);
                            pa.szerver = t.Decrypt(sw1.ReadString(), azonosítópw, 256);
                            pa.felh = t.Decrypt(sw1.ReadString(), azonosítópw, 256);
                            pa.jelszó = t.Decrypt(sw1.ReadString(), azonosítópw, 256);
                            pa.aktív = sw1.ReadBoolean();
                            pa.frissebbÓra = sw1.ReadInt32();
                            // 1.0 files have no ssl flag, so ssl keeps the constructor's false.
                            if (verzió != "1.0") pa.ssl = sw1.ReadBoolean(); //1.0.1-ben került be
                            if (verzió != "1.0" && verzió != "1.0.1" && verzió != "1.0.2")
                            {
                                pa.port = sw1.ReadInt32();
                                pa.intervalSec = sw1.ReadInt32();
                                pa.guid = sw1.ReadString();
                            }
                            else
                            {
                                // 1.0.x files store neither a port nor an interval. Port 110 is
                                // used, and an interval of 0 marks the entry to receive checkSec
                                // once the global fields have been read.
                                pa.port = 110;
                                pa.intervalSec = 0;
                            }
                        }
                        this.IMAPAdatok.Clear();
                        darab = sw1.ReadInt32();
                        for (int i = 0; i < darab; i++)
                        {
                            IMAPAdat pa = new IMAPAdat(""); this.IMAPAdatok.Add(pa);
                            pa.szerver = t.Decrypt(sw1.ReadString(), azonosítópw, 256);
                            pa.felh = t.Decrypt(sw1.ReadString(), azonosítópw, 256);
                            pa.jelszó = t.Decrypt(sw1.ReadString(), azonosítópw, 256);
                            pa.aktív = sw1.ReadBoolean();
                            pa.frissebbÓra = sw1.ReadInt32();
                            // IMAP entries store csakOlvasatlanok before ssl, matching the order
                            // Ment writes.
                            pa.csakOlvasatlanok = sw1.ReadBoolean();
                            if (verzió != "1.0") pa.ssl = sw1.ReadBoolean(); //1.0.1-ben került be
                            if (verzió != "1.0" && verzió != "1.0.1" && verzió != "1.0.2")
                            {
                                pa.port = sw1.ReadInt32();
                                pa.intervalSec = sw1.ReadInt32();
                                pa.guid = sw1.ReadString();
                            }
                            else
                            {
                                // Port 143 is used, and the 0 interval again waits for checkSec.
                                pa.port = 143;
                                pa.intervalSec = 0;
                            }
                            if (verzió == "1.0" || verzió == "1.0.1" || verzió == "1.0.2") //régi beállításoknál az ssl-es imap.gmail.com szerverhez a 993-as port kell, nem a 143-as
                            {
                                // ToLower makes the host match case-insensitive, so IMAP.Gmail.com
                                // with ssl on port 143 also becomes 993. Without ssl the port
                                // stays.
                                if (pa.szerver.ToLower() == "imap.gmail.com" && pa.ssl && pa.port != 993)
                                {
                                    pa.port = 993;
                                }
                            }
                        }
                        // The global fields follow both lists. bezárásViselkedés is read as Int16
                        // to match the short that Ment writes.
                        this.jelszó = t.Decrypt(sw1.ReadString(), azonosítópw, 256);
                        this.checkSec = sw1.ReadInt32();
                        this.bezárásViselkedés = sw1.ReadInt16();
                        // riasztás is stored from 1.0.2 on. For 1.0 and 1.0.1 files it keeps its
                        // current value.
                        if (verzió != "1.0" && verzió != "1.0.1") this.riasztás = sw1.ReadBoolean();
                        // This must run after checkSec is read, since checkSec is the value that
                        // replaces 0. Example: a 1.0.2 file with checkSec 600 gives every account
                        // intervalSec 600. A 2.0 account saved with 0 is replaced the same way.
                        foreach (POP3Adat ba in POP3Adatok)
                        {
                            if (ba.intervalSec == 0) ba.intervalSec = checkSec;
                        }
                        foreach (IMAPAdat ba in IMAPAdatok)
                        {
                            if (ba.intervalSec == 0) ba.intervalSec = checkSec;
                        }
                    }
                    sw1.Close();
                    fs1.Close();
                }

            }
            catch (Exception ex)
            {
                // The reader or stream may still be null if opening failed, so each close is
                // wrapped on its own.
                try { sw1.Close(); } catch { };
                try { fs1.Close(); } catch { };
                // On failure both account lists, the password and the interval are reset.
                POP3Adatok.Clear();
                IMAPAdatok.Clear();
                jelszó = "";
                checkSec = 900;
                // Rethrowing lets the caller show the reason, for example the computerDifferent
                // text.
                throw ex;
            }
            //autostart olvasása rendszerből
            autostart = false;
            // Autostart is recomputed from the registry on every load, even when the file was
            // missing. Any registry error leaves it false.
            try
            {
                // CreateSubKey opens the Run key and creates it if absent, so a missing key does
                // not throw here.
                RegistryKey r = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree);
                object o = r.GetValue("Veldano Levélleső", null);
                r.Close();
                String path = new FileInfo(Assembly.GetExecutingAssembly().Location).FullName;
                // Only the exact string Ment stores counts: the quoted full path of this assembly
                // followed by " kisméretben". An entry pointing elsewhere leaves autostart false.
                if (o != null && o.ToString() == "\"" + path + "\" kisméretben") autostart = true;
            }
            catch { }
        }

        /// <summary>
        /// Always writes the full current layout with passphrase p and this.verzió as the header,
        /// then updates the Run key. FileMode.Create truncates an existing file, so a failure
        /// partway through leaves a partial file before the exception is rethrown.
        /// </summary>
        public void Ment(string beállításfájl)
        {
            FileStream fs1 = null;
            BinaryWriter sw1 = null;

            try
            {
                fs1 = new FileStream(beállításfájl, FileMode.Create, FileAccess.Write);
                sw1 = new BinaryWriter(fs1);
                Titkosító t = new Titkosító();
                // The field order from here to riasztás must match Beolvas's non-1.x branch field
                // for field. A new field must be read there at the same position.
                sw1.Write(this.verzió);
                // These two values tie the file to this machine and Windows account. Beolvas
                // rejects the file on another computer or for another user.
                sw1.Write(t.Encrypt(Win32.GetBIOSSerial(),p,256));
                sw1.Write(t.Encrypt(WindowsIdentity.GetCurrent().Name,p,256));
                // Each list is preceded by its count, which tells Beolvas how many entries to
                // read.
                sw1.Write(POP3Adatok.Count);
                for (int i = 0; i < this.POP3Adatok.Count; i++)
                {
                    POP3Adat pa = (POP3Adat)this.POP3Adatok[i];
                    sw1.Write(t.Encrypt(pa.szerver,p,256));
                    sw1.Write(t.Encrypt(pa.felh,p,256));
                    sw1.Write(t.Encrypt(pa.jelszó,p,256));
                    sw1.Write(pa.aktív);
                    sw1.Write(pa.frissebbÓra);
                    sw1.Write(pa.ssl);
                    sw1.Write(pa.port);
                    sw1.Write(pa.intervalSec);
                    sw1.Write(pa.guid);
                }
                sw1.Write(IMAPAdatok.Count);
                for (int i = 0; i < this.IMAPAdatok.Count; i++)
                {
                    IMAPAdat pa = (IMAPAdat)this.IMAPAdatok[i];
                    sw1.Write(t.Encrypt(pa.szerver,p,256));
                    sw1.Write(t.Encrypt(pa.felh,p,256));
                    sw1.Write(t.Encrypt(pa.jelszó,p,256));
                    sw1.Write(pa.aktív);
                    sw1.Write(pa.frissebbÓra);
                    sw1.Write(pa.csakOlvasatlanok);
                    sw1.Write(pa.ssl);
                    sw1.Write(pa.port);
                    sw1.Write(pa.intervalSec);
                    sw1.Write(pa.guid);
                }
                sw1.Write(t.Encrypt(this.jelszó,p,256));
                sw1.Write(this.checkSec);
                // Written as a two-byte short, which Beolvas reads back with ReadInt16.
                sw1.Write(this.bezárásViselkedés);
                sw1.Write(this.riasztás);
                sw1.Close();
                fs1.Close();
            }
            catch (Exception ex)
            {
                try { sw1.Close(); } catch { };
                try { fs1.Close(); } catch { };
                throw ex;
            }

            

            //ha itt vagyunk, akkor nem volt exception, mehet a regiszterpiszkálgatás is
            RegistryKey r = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree);

            // The value stored here is the exact string Beolvas compares against to restore
            // autostart.
            if (autostart)
            {
                String path = new FileInfo(Assembly.GetExecutingAssembly().Location).FullName;
                r.SetValue("Veldano Levélleső", "\"" + path + "\" kisméretben", RegistryValueKind.String);

            }
            else
            {
                r.DeleteValue("Veldano Levélleső", false); //false : no exception if not found
            }
            r.Close();
        }

        /// <summary>
        /// Named values for bezárásViselkedés. 0 means nothing has been chosen yet, and it is also
        /// the field's starting value.
        /// </summary>
        public class BezárásViselkedés
        {
            public static short NincsMegadva = 0;
            public static short Kilép = 1;
            public static short KisMéret = 2;
        }
        /// <summary>
        /// Account fields shared by POP3 and IMAP entries. guid is the identity the delete and
        /// reorder methods match on, and an empty guid passed to either constructor is replaced by
        /// a new Guid.
        /// </summary>
        public class HitelesítőAdat
        {
            public string szerver;
            public string felh;
            public string jelszó;
            public bool ssl;
            public int port;
            public int intervalSec;

            public bool aktív;
            public int frissebbÓra;

            public string guid = "";

            /// <summary>
            /// Minimal constructor used when loading: empty strings, port 0 and a 300-second
            /// interval, which Beolvas then overwrites.
            /// </summary>
            public HitelesítőAdat(string guid)
            {
                this.szerver = "";
                this.felh = "";
                this.jelszó = "";
                this.ssl = false;
                this.port = 0;
                this.intervalSec = 300;
                this.guid = guid;
                if (guid == "") this.guid = System.Guid.NewGuid().ToString();
            }
            public HitelesítőAdat(string guid, string POP3szerver, string POP3felh, string POP3jelszó, bool ssl, int port, int intervalSec)
            {
                this.szerver = POP3szerver;
                this.felh = POP3felh;
                this.jelszó = POP3jelszó;
                this.ssl = ssl;
                this.port = port;
                this.intervalSec = intervalSec;
                this.guid = guid;
                if (guid == "") this.guid = System.Guid.NewGuid().ToString();
            }
            
        }
        public class POP3Adat : HitelesítőAdat
        {
            /// <summary>
            /// Sets aktív to false and frissebbÓra to 0. Constructors that take no frissebbÓra
            /// leave it at 0 as well.
            /// </summary>
            public POP3Adat(string guid) : base(guid) { this.aktív = false; this.frissebbÓra = 0; }
            public POP3Adat(string guid, string POP3szerver, string POP3felh, string POP3jelszó, bool ssl, int port, int intervalSec) : base(guid, POP3szerver, POP3felh, POP3jelszó, ssl, port, intervalSec) { this.aktív = false; }
            public POP3Adat(string guid, bool aktív, string POP3szerver, string POP3felh, string POP3jelszó, bool ssl, int port, int intervalSec) : base(guid, POP3szerver, POP3felh, POP3jelszó, ssl, port, intervalSec) { this.aktív = aktív; }
            public POP3Adat(string guid, bool aktív, int frissebbÓra, string POP3szerver, string POP3felh, string POP3jelszó, bool ssl, int port, int intervalSec) : base(guid, POP3szerver, POP3felh, POP3jelszó, ssl, port, intervalSec) { this.aktív = aktív; this.frissebbÓra = frissebbÓra; }
        }
        public class IMAPAdat : HitelesítőAdat
        {
            public bool csakOlvasatlanok;
            public IMAPAdat(string guid) : base(guid) { this.aktív = false; this.frissebbÓra = 0; this.csakOlvasatlanok = false; }
            public IMAPAdat(string guid, string IMAPszerver, string IMAPfelh, string IMAPjelszó, bool ssl, int port, int intervalSec) : base(guid, IMAPszerver, IMAPfelh, IMAPjelszó, ssl, port, intervalSec) { this.aktív = false; this.frissebbÓra = 0; this.csakOlvasatlanok = false; }
            public IMAPAdat(string guid, bool aktív, string IMAPszerver, string IMAPfelh, string IMAPjelszó, bool ssl, int port, int intervalSec) : base(guid, IMAPszerver, IMAPfelh, IMAPjelszó, ssl, port, intervalSec) { this.aktív = aktív; this.frissebbÓra = 0; this.csakOlvasatlanok = false; }
            public IMAPAdat(string guid, bool aktív, int frissebbÓra, string IMAPszerver, string IMAPfelh, string IMAPjelszó, bool ssl, int port, int intervalSec) : base(guid, IMAPszerver, IMAPfelh, IMAPjelszó, ssl, port, intervalSec) { this.aktív = aktív; this.frissebbÓra = frissebbÓra; this.csakOlvasatlanok = false; }
            public IMAPAdat(string guid, bool aktív, int frissebbÓra, bool csakOlvasatlanok, string IMAPszerver, string IMAPfelh, string IMAPjelszó, bool ssl, int port, int intervalSec) : base(guid, IMAPszerver, IMAPfelh, IMAPjelszó, ssl, port, intervalSec) { this.aktív = aktív; this.frissebbÓra = frissebbÓra; this.csakOlvasatlanok = csakOlvasatlanok; }
            /// <summary>
            /// Equality by guid alone lets ArrayList.Remove find an IMAP entry through a different
            /// object. POP3Adat has no such override.
            /// </summary>
            public override bool Equals(object obj)
            {
                return (obj != null && obj is IMAPAdat && (obj as IMAPAdat).guid==this.guid);
            }
        }
    }
}
