// Stand-in for the SMTP mail service (sending a file by mail as the user's mailbox): each mail is
// recorded in Sent, not sent.
using System.Collections.Generic;
using System.IO;

namespace Bralera.Utils
{
    public static class EmailStmp
    {
        public class Mail
        {
            public string From, To, Title, Content, Attachment;
        }

        /// <summary>Every mail "sent".</summary>
        public static readonly List<Mail> Sent = new List<Mail>();

        /// <summary>"1" when the mail went out, else the failure text (a missing attachment, no sender or receiver).</summary>
        public static string SendEmailFile(string fromEmail, string password, string toEmail, string filePath, string content, string title)
        {
            if (string.IsNullOrEmpty(fromEmail) || string.IsNullOrEmpty(toEmail) || !toEmail.Contains("@"))
                return "The specified string is not in the form required for an e-mail address.";
            if (string.IsNullOrEmpty(password))
                return "The SMTP server requires a secure connection or the client was not authenticated.";
            if (!string.IsNullOrEmpty(filePath) && !File.Exists(filePath))
                return "Could not find file '" + filePath + "'.";
            lock (Sent)
                Sent.Add(new Mail { From = fromEmail, To = toEmail, Title = title, Content = content, Attachment = filePath });
            return "1";
        }
    }
}
