/*
 * Holds one message's summary for display: sender, subject, plain or HTML body, received time and
 * a user-set Checked flag. Two instances count as equal when their ID strings match, and the
 * comparer sorts instances by time.
 */
using System;
using System.Collections.Generic;

namespace EmailChecker.Models
{
    public class SimpleMailData
    {
        public string ID = "", subject = "", bodyText = "", bodyHtml = "";
        public string senderName, senderEmail;
        public DateTime time;
        public bool bodyIsHtml;

        public bool Checked { get; set; }

        public string Sender
        {
            get
            {
                // An empty name gives the bare address; any other name gives the form "Name
                // <address>".
                return senderName != "" ? senderName + " <" + senderEmail + ">" : senderEmail;
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
        }

        public string TimeStr
        {
            get
            {
                // Year first with dot separators and a 24-hour clock.
                return time.ToString("yyyy. MM. dd. HH:mm");
            }
        }

        public SimpleMailData(string ID, string senderName, string senderEmail, DateTime time)
        {
            this.ID = ID;
            this.senderName = senderName;
            this.senderEmail = senderEmail;
            this.time = time;
        }

        public override bool Equals(object obj)
        {
            // Only ID is compared; sender, time and body fields are ignored.
            return obj != null && obj is SimpleMailData && (obj as SimpleMailData).ID == ID;
        }
    }

    public class SimpleMailDataComparer : IComparer<SimpleMailData>
    {
        public int Compare(SimpleMailData d1, SimpleMailData d2)
        {
            // Negative when d1 is earlier, so sorting with this comparer puts the oldest message
            // first.
            return DateTime.Compare(d1.time, d2.time);
        }
    }
}
