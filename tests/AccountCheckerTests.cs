using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using EmailChecker.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One Dovecot instance serves every test in this class. Each test uses its own user, so their
    /// mailboxes do not mix.
    /// </summary>
    public class AccountCheckerTests : IClassFixture<MailServer>
    {
        readonly MailServer server;

        public AccountCheckerTests(MailServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// The "r" format does not convert the time and always appends "GMT", so callers pass UTC
        /// times. "GMT" becomes "+0000", e.g. "Tue, 01 Dec 2026 10:30:00 +0000".
        /// </summary>
        static string Mail(string from, string subject, DateTime date, string body, string type = "text/plain", string sender = null)
        {
            return "From: " + from + "\nTo: someone@example.org\n" + (sender != null ? "Sender: " + sender + "\n" : "") +
                "Subject: " + subject + "\nDate: " + date.ToString("r").Replace("GMT", "+0000") +
                "\nMIME-Version: 1.0\nContent-Type: " + type + "; charset=utf-8\n\n" + body + "\n";
        }

        // One operation on a new AccountChecker, as AccountController makes one for each; returns
        // what its event carried: the list, mail or flags, and the exception.
        static Tuple<object, Exception> Run(bool imap, string user, string password, int hourLimit, Action<AccountChecker> start)
        {
            var ac = new AccountChecker("127.0.0.1", imap ? MailServer.ImapPort : MailServer.Pop3Port, user, password, false, imap, hourLimit);
            Tuple<object, Exception> result = null;
            var done = new ManualResetEvent(false);
            // Whichever event fires stores its payload. Each operation is expected to raise
            // exactly one of them.
            ac.Finished += (c, list, exc) => { result = Tuple.Create((object)list, exc); done.Set(); };
            ac.BodyDownloaded += (c, smd, exc) => { result = Tuple.Create((object)smd, exc); done.Set(); };
            ac.Deleted += (c, ok, exc) => { result = Tuple.Create((object)ok, exc); done.Set(); };
            ac.Seen += (c, ok, exc) => { result = Tuple.Create((object)ok, exc); done.Set(); };
            start(ac);
            // A missing event fails the test after 30 seconds instead of hanging it.
            Assert.True(done.WaitOne(30000), "no event from the checker");
            return result;
        }

        /// <summary>
        /// Asserts that no exception came back before casting. The cast throws if a different event
        /// answered.
        /// </summary>
        static T Ok<T>(Tuple<object, Exception> result)
        {
            Assert.Null(result.Item2);
            return (T)result.Item1;
        }

        static List<SimpleMailData> Download(bool imap, string user, string password, int hourLimit = 0)
        {
            return Ok<List<SimpleMailData>>(Run(imap, user, password, hourLimit, ac => ac.StartDownload()));
        }

        [Fact]
        public void ImapListsUnseenReadsBodiesMarksReadAndDeletes()
        {
            var date = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc);
            server.Deliver("imapuser", Mail("Anna Kiss <anna@example.org>", "HTML one", date, "<p>Hello <b>there</b></p>", "text/html"));
            server.Deliver("imapuser", Mail("bela@example.org", "Plain one", date, "Just text"));
            // Delivered already read, so the UNSEEN search leaves it out and the list has two
            // mails.
            server.Deliver("imapuser", Mail("cili@example.org", "Read one", date, "old"), seen: true);

            var list = Download(true, "imapuser", "imappass");
            Assert.Equal(new[] { "HTML one", "Plain one" }, list.Select(m => m.subject).OrderBy(s => s));
            var html = list.Single(m => m.subject == "HTML one");
            var plain = list.Single(m => m.subject == "Plain one");
            Assert.Equal(new[] { "Anna Kiss", "anna@example.org" }, new[] { html.senderName, html.senderEmail });
            Assert.Equal("bela@example.org", plain.senderEmail);
            // The checker reports times in local time.
            Assert.Equal(date.ToLocalTime(), html.time);
            Assert.True(uint.Parse(html.ID) > 0 && html.ID != plain.ID);

            var body = Ok<SimpleMailData>(Run(true, "imapuser", "imappass", 0, ac => ac.StartGetBody(html.ID)));
            Assert.True(body.bodyIsHtml);
            Assert.Contains("Hello <b>there</b>", body.bodyHtml);
            body = Ok<SimpleMailData>(Run(true, "imapuser", "imappass", 0, ac => ac.StartGetBody(plain.ID)));
            Assert.False(body.bodyIsHtml);
            Assert.Contains("Just text", body.bodyText);

            Assert.Equal(new[] { true }, Ok<List<bool>>(Run(true, "imapuser", "imappass", 0, ac => ac.StartSeen(new List<string> { html.ID }))));
            // Once the HTML mail is marked read, only the plain one is unseen.
            Assert.Equal(new[] { "Plain one" }, Download(true, "imapuser", "imappass").Select(m => m.subject));

            Assert.Equal(new[] { true }, Ok<List<bool>>(Run(true, "imapuser", "imappass", 0, ac => ac.StartDelete(new List<string> { plain.ID }))));
            Assert.Empty(Download(true, "imapuser", "imappass"));
            // Three were delivered and one was expunged, leaving the read mail and the one marked
            // read.
            Assert.Equal(2, server.Count("imapuser"));
        }

        [Fact]
        public void Pop3ListsByHourLimitReadsBodiesAndDeletes()
        {
            DateTime now = DateTime.Now;
            server.Deliver("popuser", Mail("Anna <anna@example.org>", "hour ago", now.AddHours(-1).ToUniversalTime(), "first body", sender: "Anna Sender <sender@example.org>"));
            server.Deliver("popuser", Mail("bela@example.org", "three hours ago", now.AddHours(-3).ToUniversalTime(), "second"));
            // These two mails lie one minute either side of midnight; the test expects an hour
            // limit of -1 to keep only today's.
            server.Deliver("popuser", Mail("cili@example.org", "today start", DateTime.Today.AddMinutes(1).ToUniversalTime(), "third"));
            server.Deliver("popuser", Mail("dani@example.org", "yesterday end", DateTime.Today.AddMinutes(-1).ToUniversalTime(), "fourth"));

            var all = Download(false, "popuser", "poppass", 0);
            Assert.Equal(4, all.Count);
            var first = all.Single(m => m.subject == "hour ago");
            Assert.Equal(new[] { "Anna", "anna@example.org" }, new[] { first.senderName, first.senderEmail });
            // With a limit of 2 hours, the three-hour-old mail is expected to drop out.
            Assert.Equal(new[] { "hour ago" }, Download(false, "popuser", "poppass", 2).Select(m => m.subject));
            var today = Download(false, "popuser", "poppass", -1).Select(m => m.subject).ToList();
            Assert.Contains("today start", today);
            Assert.DoesNotContain("yesterday end", today);

            var body = Ok<SimpleMailData>(Run(false, "popuser", "poppass", 0, ac => ac.StartGetBody(first.ID)));
            // The body request is expected to report the Sender header, where the list reported
            // From.
            Assert.Equal(new[] { "Anna Sender", "sender@example.org", "hour ago" }, new[] { body.senderName, body.senderEmail, body.subject });
            Assert.False(body.bodyIsHtml);
            Assert.Contains("first body", body.bodyText);
            var missing = Run(false, "popuser", "poppass", 0, ac => ac.StartGetBody("no-such-uid"));
            // A UID that no longer exists ends with the exc_not_exist text in the current UI
            // language.
            Assert.Equal(Texts.Get("exc_not_exist"), missing.Item2.Message);

            Assert.Equal(new[] { true }, Ok<List<bool>>(Run(false, "popuser", "poppass", 0, ac => ac.StartDelete(new List<string> { first.ID }))));
            Assert.DoesNotContain(Download(false, "popuser", "poppass", 0), m => m.ID == first.ID);
            // Four were delivered and one was deleted.
            Assert.Equal(3, server.Count("popuser"));
        }

        [Fact]
        public void WrongPasswordFinishesWithErrorAndNoList()
        {
            // Both protocols must report a failed login through Finished, with no list.
            foreach (bool imap in new[] { true, false })
            {
                var result = Run(imap, imap ? "imapuser" : "popuser", "wrong", 0, ac => ac.StartDownload());
                Assert.Null(result.Item1);
                Assert.NotNull(result.Item2);
            }
        }
    }
}
