using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    public class VersionTests
    {
        // Pages by path, served by a local HTTP listener that WebClient reaches as its proxy.
        readonly Dictionary<string, string> pages = new Dictionary<string, string>();

        void Serve(TcpListener listener)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // A proxy request carries the absolute URI, so only its path picks the page,
                    // whatever the host.
                    string path = new Uri(reader.ReadLine().Split(' ')[1]).AbsolutePath;
                    // Skips the headers up to the blank line.
                    while (reader.ReadLine() != "") { }
                    string page;
                    // An unknown path leaves page null, giving an empty body with a 404.
                    byte[] body = Encoding.UTF8.GetBytes(pages.TryGetValue(path, out page) ? page : "");
                    byte[] head = Encoding.ASCII.GetBytes((page != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                        "\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        // Runs the check as MainWindow does: StartChecking, then VersionCheckFinished.
        static Tuple<bool, bool, string> Check()
        {
            Tuple<bool, bool, string> result = null;
            var done = new ManualResetEvent(false);
            var ver = new Common.Version();
            ver.VersionCheckFinished += (ok, newver, v) => { result = Tuple.Create(ok, newver, v); done.Set(); };
            ver.StartChecking();
            Assert.True(done.WaitOne(30000));
            return result;
        }

        [Fact]
        public void CheckReportsNewerEqualFollowedAndMissingVersions()
        {
            // Port 0 lets the system pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A background thread, because the loop never ends and must not keep the process
            // alive.
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            string current = Common.Version.CurrentVersion;
            string[] parts = current.Split('.');
            // Bumps the third part, e.g. "1.0.2" gives "1.0.3". The current version needs at least
            // three parts.
            string newer = parts[0] + "." + parts[1] + "." + (int.Parse(parts[2]) + 1);

            pages["/verzio.html"] = "<html><body><verzioo>" + newer + "</verzioo></body></html>";
            Assert.Equal(Tuple.Create(true, true, newer), Check());

            pages["/verzio.html"] = "<html><body><verzioo>" + current + "</verzioo></body></html>";
            Assert.Equal(Tuple.Create(true, false, current), Check());

            pages["/verzio.html"] = "<html><body>Moved: <a class=\"x\" href=\"http://updates.example/uj/verzio.html\">here</a></body></html>";
            pages["/uj/verzio.html"] = "<verzioo>" + newer + ".1</verzioo>";
            Assert.Equal(Tuple.Create(true, true, newer + ".1"), Check());

            pages["/verzio.html"] = "<html><body>No version here.</body></html>";
            Assert.False(Check().Item1);
        }
    }
}
