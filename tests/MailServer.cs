using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Starts Dovecot on 127.0.0.1 (IMAP 10143, POP3 10110) with the config and users in
    /// tests/dovecot, in a folder of its own, and stops it at the end.
    /// </summary>
    public class MailServer : IDisposable
    {
        public const int ImapPort = 10143, Pop3Port = 10110;
        /// <summary>
        /// A fresh folder per fixture, so separate runs never share mailboxes or config.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ecdovecot" + Guid.NewGuid().ToString("N"));
        readonly string conf;
        int count;

        public MailServer()
        {
            string src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dovecot");
            Directory.CreateDirectory(Path.Combine(dir, "mail"));
            Directory.CreateDirectory(Path.Combine(dir, "home"));
            conf = Path.Combine(dir, "dovecot.conf");
            // The config names its paths through @DIR@, which is replaced with this folder.
            File.WriteAllText(conf, File.ReadAllText(Path.Combine(src, "dovecot.conf")).Replace("@DIR@", dir));
            File.Copy(Path.Combine(src, "users"), Path.Combine(dir, "users"));
            // Run throws if chown fails, for example when the tests lack the rights to change
            // owners.
            Run("chown", "-R mail:mail " + dir + "/mail " + dir + "/home");
            Run("dovecot", "-c " + conf);
            // Waits until both ports accept connections, trying 51 times 200 ms apart, about 10
            // seconds. The last SocketException is then rethrown.
            foreach (int port in new[] { ImapPort, Pop3Port })
                for (int i = 0; ; i++)
                    try { new TcpClient("127.0.0.1", port).Close(); break; }
                    catch (SocketException) { if (i == 50) throw; Thread.Sleep(200); }
        }

        /// <summary>Writes the mail as an RFC 822 file into the user's Maildir, new or seen.</summary>
        public void Deliver(string user, string mail, bool seen = false)
        {
            string box = Path.Combine(dir, "mail", user);
            foreach (string sub in new[] { "new", "cur", "tmp" })
                Directory.CreateDirectory(Path.Combine(box, sub));
            // Ticks plus a counter keep names unique, even for two mails in the same tick.
            string name = DateTime.Now.Ticks + "." + Interlocked.Increment(ref count) + ".test";
            // Maildir keeps read mail in cur with the ":2,S" suffix and unread mail in new. Line
            // ends become CRLF.
            File.WriteAllText(Path.Combine(box, seen ? "cur" : "new", seen ? name + ":2,S" : name), mail.Replace("\n", "\r\n"));
            Run("chown", "-R mail:mail " + box);
        }

        public int Count(string user)
        {
            string box = Path.Combine(dir, "mail", user);
            return Directory.GetFiles(Path.Combine(box, "new")).Length + Directory.GetFiles(Path.Combine(box, "cur")).Length;
        }

        public void Dispose()
        {
            Run("dovecot", "-c " + conf + " stop");
            // A folder still in use is left behind rather than failing the test run.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        static void Run(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception(file + " " + args + " exited with " + p.ExitCode);
        }
    }
}
