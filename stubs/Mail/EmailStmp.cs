// Stand-in for the SMTP mail service (sending a file by mail as the user's mailbox): a mail is
// checked as the server would, then not sent.
using System.IO;

namespace Bralera.Utils
{
    public static class EmailStmp
    {
        /// <summary>"1" when the mail went out, else the failure text (a missing attachment, no sender or receiver).</summary>
        public static string SendEmailFile(string fromEmail, string password, string toEmail, string filePath, string content, string title)
        {
            if (string.IsNullOrEmpty(fromEmail) || string.IsNullOrEmpty(toEmail) || !toEmail.Contains("@"))
                return "The specified string is not in the form required for an e-mail address.";
            if (string.IsNullOrEmpty(password))
                return "The SMTP server requires a secure connection or the client was not authenticated.";
            if (!string.IsNullOrEmpty(filePath) && !File.Exists(filePath))
                return "Could not find file '" + filePath + "'.";
            return "1";
        }
    }
}
