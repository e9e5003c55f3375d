using System;
using System.IO;
using System.Text;
using Common;
using EmailChecker.Models;
using EmailChecker.Presenters;
using Xunit;

namespace Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A fresh directory per test class instance, so saved files from different tests never
        /// meet; Dispose removes it with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ec" + Guid.NewGuid().ToString("N"));
        string File1 { get { return Path.Combine(dir, "beallitasok.dat"); } }

        public SettingsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedSettingsReadBackWhole()
        {
            var b = new Beállítások();
            b.HozzáadPOP3(true, 5, "pop.example", "anna", "pw1", true, 995, 120);
            b.HozzáadIMAP(false, -1, true, "imap.example", "bela", "pw2", false, 143, 240);
            b.jelszó = Titkosító.CalculateSHA1("titok", Encoding.UTF8);
            b.checkSec = 600;
            b.bezárásViselkedés = Beállítások.BezárásViselkedés.KisMéret;
            b.riasztás = true;
            b.Ment(File1);

            var r = new Beállítások();
            r.Beolvas(File1);
            var p = (Beállítások.POP3Adat)r.POP3Adatok[0];
            var i = (Beállítások.IMAPAdat)r.IMAPAdatok[0];
            var p0 = (Beállítások.POP3Adat)b.POP3Adatok[0];
            var i0 = (Beállítások.IMAPAdat)b.IMAPAdatok[0];
            // The account guid must survive the round trip unchanged, and so must the -1 on the
            // IMAP account.
            Assert.Equal(new object[] { "pop.example", "anna", "pw1", true, 5, true, 995, 120, p0.guid },
                new object[] { p.szerver, p.felh, p.jelszó, p.aktív, p.frissebbÓra, p.ssl, p.port, p.intervalSec, p.guid });
            Assert.Equal(new object[] { "imap.example", "bela", "pw2", false, -1, true, false, 143, 240, i0.guid },
                new object[] { i.szerver, i.felh, i.jelszó, i.aktív, i.frissebbÓra, i.csakOlvasatlanok, i.ssl, i.port, i.intervalSec, i.guid });
            Assert.Equal(b.jelszó, r.jelszó);
            Assert.Equal(600, r.checkSec);
            Assert.Equal(Beállítások.BezárásViselkedés.KisMéret, r.bezárásViselkedés);
            Assert.True(r.riasztás);
        }

        [Fact]
        public void OldFileGetsDefaultPortsAndGlobalInterval()
        {
            const string pw = "Veldano Levélleső";
            var t = new Titkosító();
            using (var w = new BinaryWriter(File.Create(File1)))
            {
                // Field order here is the old file layout and must match what Beolvas expects
                // exactly. No per-account port, interval or guid is written.
                w.Write("1.0.2");
                w.Write(1);
                foreach (var s in new[] { "pop.example", "anna", "pw1" }) w.Write(t.Encrypt(s, pw, 256));
                w.Write(true); w.Write(3); w.Write(false);
                // Two IMAP accounts, so the default port depends on the host: 993 for
                // imap.gmail.com and 143 for the other.
                w.Write(2);
                foreach (var s in new[] { "imap.gmail.com", "bela", "pw2" }) w.Write(t.Encrypt(s, pw, 256));
                w.Write(true); w.Write(0); w.Write(true); w.Write(true);
                foreach (var s in new[] { "imap.example", "cili", "pw3" }) w.Write(t.Encrypt(s, pw, 256));
                w.Write(true); w.Write(0); w.Write(false); w.Write(true);
                w.Write(t.Encrypt("", pw, 256));
                // The single global interval, which every account must inherit.
                w.Write(450);
                // Written as a short, and must read back as Kilép.
                w.Write((short)1);
                w.Write(true);
            }

            var r = new Beállítások();
            r.Beolvas(File1);
            var p = (Beállítások.POP3Adat)r.POP3Adatok[0];
            var gmail = (Beállítások.IMAPAdat)r.IMAPAdatok[0];
            var other = (Beállítások.IMAPAdat)r.IMAPAdatok[1];
            Assert.Equal(new object[] { "anna", 110, 450 }, new object[] { p.felh, p.port, p.intervalSec });
            Assert.Equal(new object[] { "bela", 993, 450, true }, new object[] { gmail.felh, gmail.port, gmail.intervalSec, gmail.csakOlvasatlanok });
            Assert.Equal(new object[] { "cili", 143, 450 }, new object[] { other.felh, other.port, other.intervalSec });
            // No guid is stored, so each account must receive its own on load.
            Assert.NotEqual(gmail.guid, other.guid);
            Assert.Equal(Beállítások.BezárásViselkedés.Kilép, r.bezárásViselkedés);
        }

        [Fact]
        public void FileOfAnotherUserIsRefused()
        {
            var b = new Beállítások();
            b.HozzáadPOP3(true, 5, "pop.example", "anna", "pw1", true, 995, 120);
            b.jelszó = "X";
            b.Ment(File1);
            // The user stamp is replaced by the computer stamp, as if another user had written it.
            string verzió, computer;
            byte[] rest;
            using (var rd = new BinaryReader(File.OpenRead(File1)))
            {
                verzió = rd.ReadString();
                computer = rd.ReadString();
                rd.ReadString();
                // Reads up to 100000 bytes, which covers everything after the third stamp in a
                // file this small.
                rest = rd.ReadBytes(100000);
            }
            using (var w = new BinaryWriter(File.Create(File1)))
            {
                w.Write(verzió); w.Write(computer); w.Write(computer); w.Write(rest);
            }

            var r = new Beállítások();
            // The load must fail with the localised message and leave nothing half-read behind.
            var e = Assert.Throws<Exception>(() => r.Beolvas(File1));
            Assert.Equal(Texts.Get("computerDifferent"), e.Message);
            Assert.Empty(r.POP3Adatok);
            Assert.Equal("", r.jelszó);
        }

        [Fact]
        public void AccountMovesBeforeAnotherOnlyWithinItsList()
        {
            var b = new Beállítások();
            var i1 = b.HozzáadIMAP(true, 0, true, "a", "1", "", false, 143, 60);
            var i2 = b.HozzáadIMAP(true, 0, true, "b", "2", "", false, 143, 60);
            var i3 = b.HozzáadIMAP(true, 0, true, "c", "3", "", false, 143, 60);
            var p1 = b.HozzáadPOP3(true, 0, "d", "4", "", false, 110, 60);

            // Moves the first account in front of the second. It returns false when the first is
            // already there or the two belong to different lists, and the order stays as it was.
            Assert.True(b.SorrendetMódosít(i3, i1));
            Assert.Equal(new object[] { i3, i1, i2 }, b.IMAPAdatok.ToArray());
            Assert.False(b.SorrendetMódosít(i3, i1));
            Assert.False(b.SorrendetMódosít(p1, i2));
            Assert.False(b.SorrendetMódosít(i2, p1));
            Assert.Equal(new object[] { i3, i1, i2 }, b.IMAPAdatok.ToArray());
            Assert.Equal(new object[] { p1 }, b.POP3Adatok.ToArray());
        }

        [Fact]
        public void PresenterChecksPasswordAndSavesCloseBehaviour()
        {
            // Points the per-user configuration location at the temporary directory, which Dispose
            // removes.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            var app = new ApplicationPresenter();
            app.beállítások.jelszó = Titkosító.CalculateSHA1("titok", Encoding.UTF8);
            Assert.True(app.PasswordOK("titok"));
            // The stored SHA-1 hash makes the check case-sensitive.
            Assert.False(app.PasswordOK("Titok"));

            // Each call must be saved at once, since a new presenter reads the behaviour back.
            app.SetClose(true, false);
            Assert.Equal(Beállítások.BezárásViselkedés.KisMéret, new ApplicationPresenter().beállítások.bezárásViselkedés);
            app.SetClose(false, true);
            var read = new ApplicationPresenter();
            Assert.Equal(Beállítások.BezárásViselkedés.Kilép, read.beállítások.bezárásViselkedés);
            Assert.True(read.PasswordOK("titok"));
        }
    }
}
