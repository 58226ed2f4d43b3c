/*
 * Holds one password entry. The constructor turns null text into empty strings and stamps the
 * local creation time.
 */
using System;

namespace Ylva
{
    internal class StorageEntry
    {
        public string Title { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Url { get; set; }
        public string Notes { get; set; }
        public string Timestamp { get; set; }
        public bool Hidden { get; set; }
        public string GuidID { get; set; }

        public StorageEntry(string title, string user, string password, string url, string notes)
        {
            Title = title == null ? "" : title;
            User = user == null ? "" : user;
            Password = password == null ? "" : password;
            Url = url == null ? "" : url;
            Notes = notes == null ? "" : notes;
            // The time is local, has no zone, and is in 24-hour year-month-day order.
            Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // StorageManager matches entries by this string in Hide, SetUnHidden and Replace, so a
            // duplicated entry gets its own identity.
            GuidID = Guid.NewGuid().ToString();
            Hidden = false;
        }
    }
}
