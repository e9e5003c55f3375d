// Stand-in for the ImapX IMAP client library, which no package registry here serves. It holds
// only the types and members that EmailChecker calls, and hands the IMAP work on to MailKit and
// the MIME work on to MimeKit.
using System;
using System.Collections.Generic;
using System.Linq;
using ImapX.Authentication;
using ImapX.Enums;
using MailKit;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace ImapX.Enums
{
    [Flags]
    public enum MessageFetchMode
    {
        Flags = 1,
        InternalDate = 2,
        Size = 4,
        Headers = 8,
        BodyStructure = 16,
        Body = 32
    }
}

namespace ImapX.Authentication
{
    public class PlainCredentials
    {
        public string Login { get; private set; }
        public string Password { get; private set; }

        public PlainCredentials(string login, string password)
        {
            Login = login;
            Password = password;
        }
    }
}

namespace ImapX
{
    public class ClientBehavior
    {
        /// <summary>True opens folders read-only (EXAMINE), false read-write (SELECT).</summary>
        public bool ExamineFolders = true;
        public MessageFetchMode MessageFetchMode = MessageFetchMode.Flags | MessageFetchMode.Headers;
    }

    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();

        public string Host { get; set; }
        public int Port { get; set; }
        public bool UseSsl { get; set; }
        public PlainCredentials Credentials { get; set; }
        public ClientBehavior Behavior { get; private set; }
        public FolderCollection Folders { get; private set; }

        public ImapClient()
        {
            Behavior = new ClientBehavior();
            Folders = new FolderCollection(this);
        }

        internal MailKit.Net.Imap.ImapClient Client { get { return client; } }

        public bool Connect()
        {
            client.Connect(Host, Port, UseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            return true;
        }

        public bool Login()
        {
            client.Authenticate(Credentials.Login, Credentials.Password);
            return true;
        }

        public void Disconnect()
        {
            client.Disconnect(true);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    public class FolderCollection
    {
        private readonly ImapClient owner;

        internal FolderCollection(ImapClient owner)
        {
            this.owner = owner;
        }

        public Folder Inbox { get { return new Folder(owner); } }
    }

    public class Folder
    {
        private readonly ImapClient owner;

        internal Folder(ImapClient owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Runs an IMAP search on this folder; the criteria "UNSEEN" and "UID n" are understood.
        /// </summary>
        public Message[] Search(string query, MessageFetchMode mode)
        {
            IMailFolder inbox = owner.Client.Inbox;
            if (!inbox.IsOpen)
                inbox.Open(owner.Behavior.ExamineFolders ? FolderAccess.ReadOnly : FolderAccess.ReadWrite);
            // Only "UNSEEN" and "UID n" are accepted here; any other criteria throw
            // NotSupportedException, whereas ImapX sends the query on to the server.
            string[] words = query.Trim().Split(' ');
            SearchQuery searchQuery;
            if (words.Length == 1 && words[0].ToUpperInvariant() == "UNSEEN")
                searchQuery = SearchQuery.NotSeen;
            else if (words.Length == 2 && words[0].ToUpperInvariant() == "UID")
                searchQuery = SearchQuery.Uids(new[] { new UniqueId(uint.Parse(words[1])) });
            else
                throw new NotSupportedException("Search criteria not supported: " + query);
            IList<UniqueId> uids = inbox.Search(searchQuery);
            if (uids.Count == 0)
                return new Message[0];
            // The mode argument is ignored here: UID, envelope and flags are always fetched,
            // whereas ImapX fetches what the mode names.
            return inbox.Fetch(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.Flags)
                .Select(summary => new Message(inbox, summary)).ToArray();
        }
    }

    public class MailAddress
    {
        public string DisplayName { get; private set; }
        public string Address { get; private set; }

        internal MailAddress(string displayName, string address)
        {
            DisplayName = displayName;
            Address = address;
        }
    }

    public class MessageBody
    {
        public string Html { get; private set; }
        public string Text { get; private set; }
        public bool HasHtml { get { return Html != null; } }

        internal MessageBody(string html, string text)
        {
            Html = html;
            Text = text;
        }
    }

    public class Message
    {
        private readonly IMailFolder folder;
        private readonly UniqueId uid;
        private MessageBody body;

        public long UId { get; private set; }
        public MailAddress From { get; private set; }
        public DateTime? Date { get; private set; }
        public string Subject { get; private set; }

        internal Message(IMailFolder folder, IMessageSummary summary)
        {
            this.folder = folder;
            uid = summary.UniqueId;
            UId = uid.Id;
            MailboxAddress from = summary.Envelope.From.Mailboxes.FirstOrDefault();
            if (from != null)
                From = new MailAddress(from.Name ?? "", from.Address);
            if (summary.Envelope.Date.HasValue)
                Date = summary.Envelope.Date.Value.LocalDateTime;
            Subject = summary.Envelope.Subject;
        }

        /// <summary>The body is downloaded on first use, without setting the Seen flag.</summary>
        public MessageBody Body
        {
            get
            {
                if (body == null)
                {
                    MimeMessage message = folder.GetMessage(uid);
                    body = new MessageBody(message.HtmlBody, message.TextBody);
                }
                return body;
            }
        }

        /// <summary>Setting it sets or clears the \Seen flag on the server.</summary>
        public bool Seen
        {
            set
            {
                if (value)
                    folder.AddFlags(uid, MessageFlags.Seen, true);
                else
                    folder.RemoveFlags(uid, MessageFlags.Seen, true);
            }
        }

        /// <summary>Flags the message deleted and expunges it from the server.</summary>
        public bool Remove()
        {
            folder.AddFlags(uid, MessageFlags.Deleted, true);
            folder.Expunge(new[] { uid });
            return true;
        }
    }
}
