// Stand-in for the LumiSoft.Net mail library, which no package registry here serves. It holds
// only the POP3 client and mail parsing members that EmailChecker calls, and hands the POP3 work
// on to MailKit and the MIME parsing on to MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;

namespace LumiSoft.Net.POP3.Client
{
    public class POP3_Client : IDisposable
    {
        private readonly Pop3Client client = new Pop3Client();

        public POP3_ClientMessageCollection Messages { get; private set; }

        public void Connect(string host, int port, bool ssl)
        {
            client.Connect(host, port, ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        /// <summary>Authenticates and reads the list of messages with their UIDs.</summary>
        public void Login(string user, string password)
        {
            client.Authenticate(user, password);
            IList<string> uids = client.GetMessageUids();
            Messages = new POP3_ClientMessageCollection(uids.Select((uid, i) => new POP3_ClientMessage(client, i, uid)).ToList());
        }

        /// <summary>Ends the session with QUIT, so messages marked for deletion are deleted.</summary>
        public void Disconnect()
        {
            client.Disconnect(true);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    public class POP3_ClientMessageCollection
    {
        private readonly List<POP3_ClientMessage> messages;

        internal POP3_ClientMessageCollection(List<POP3_ClientMessage> messages)
        {
            this.messages = messages;
        }

        public int Count { get { return messages.Count; } }

        public POP3_ClientMessage this[int index] { get { return messages[index]; } }
    }

    public class POP3_ClientMessage
    {
        private readonly Pop3Client client;
        private readonly int index;

        public string UID { get; private set; }

        internal POP3_ClientMessage(Pop3Client client, int index, string uid)
        {
            this.client = client;
            this.index = index;
            UID = uid;
        }

        public byte[] HeaderToByte()
        {
            return ToBytes(client.GetStream(index, true));
        }

        public byte[] MessageToByte()
        {
            return ToBytes(client.GetStream(index, false));
        }

        /// <summary>Marks the message; the server deletes it when the session ends.</summary>
        public void MarkForDeletion()
        {
            client.DeleteMessage(index);
        }

        private static byte[] ToBytes(Stream stream)
        {
            using (stream)
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}

namespace LumiSoft.Net.Mail
{
    public class Mail_t_Mailbox
    {
        public string DisplayName { get; private set; }
        public string Address { get; private set; }

        internal Mail_t_Mailbox(MailboxAddress mailbox)
        {
            DisplayName = mailbox.Name ?? "";
            Address = mailbox.Address;
        }
    }

    public class Mail_t_MailboxList : List<Mail_t_Mailbox>
    {
    }

    public class Mail_Message
    {
        /// <summary>The Date header in UTC; DateTime.MinValue when there is none.</summary>
        public DateTime Date { get; private set; }
        /// <summary>The From mailboxes; null when there is no From header.</summary>
        public Mail_t_MailboxList From { get; private set; }
        /// <summary>The Sender header; null when there is none.</summary>
        public Mail_t_Mailbox Sender { get; private set; }
        public string Subject { get; private set; }
        public string BodyText { get; private set; }
        public string BodyHtmlText { get; private set; }

        public static Mail_Message ParseFromByte(byte[] data)
        {
            MimeMessage message = MimeMessage.Load(new MemoryStream(data));
            Mail_Message result = new Mail_Message();
            result.Date = message.Date.UtcDateTime;
            if (message.From.Mailboxes.Any())
            {
                result.From = new Mail_t_MailboxList();
                result.From.AddRange(message.From.Mailboxes.Select(m => new Mail_t_Mailbox(m)));
            }
            if (message.Sender != null)
                result.Sender = new Mail_t_Mailbox(message.Sender);
            result.Subject = message.Subject;
            result.BodyText = message.TextBody;
            result.BodyHtmlText = message.HtmlBody;
            return result;
        }
    }
}
