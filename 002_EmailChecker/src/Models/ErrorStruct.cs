/*
 * Records one error with its time, message and kind. TimeStr formats the time to the minute, and
 * TypeStr turns the kind into localized text through Texts.Get, returning an empty string for
 * none. ErrorStructComparer sorts entries oldest first.
 */
using System;
using System.Collections.Generic;

namespace EmailChecker.Models
{
    public class ErrorStruct
    {
        public DateTime time;
        public string error;
        public ErrorType errType;

        public ErrorStruct(DateTime time, string error, ErrorType errType)
        {
            this.time = time;
            this.error = error;
            this.errType = errType;
        }

        public string TimeStr
        {
            get
            {
                return this.time.ToString("yyyy. MM. dd. HH:mm");
            }
        }
        public string ErrorStr
        {
            get
            {
                return this.error;
            }
        }
        public string TypeStr
        {
            get
            {
                switch (errType)
                {
                    case ErrorType.list:
                        return Common.Texts.Get("error_listdownload");
                    case ErrorType.delete:
                        return Common.Texts.Get("error_delete");
                    case ErrorType.download:
                        return Common.Texts.Get("error_bodydownload");
                    case ErrorType.seen:
                        return Common.Texts.Get("error_seen");
                }
                return "";
            }
        }

        public class ErrorStructComparer : IComparer<ErrorStruct>
        {
            /// <summary>
            /// Compares only the timestamps, so two errors at the same moment count as equal,
            /// whatever their text or kind.
            /// </summary>
            public int Compare(ErrorStruct d1, ErrorStruct d2)
            {
                return DateTime.Compare(d1.time, d2.time);
            }
        }
        public enum ErrorType { list, delete, download, seen, none };
    }
}
