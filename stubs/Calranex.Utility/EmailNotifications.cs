// Stand-in for the maker's utility library (Calranex.Utility), which can't be had: sends mail
// with System.Net.Mail.
using System;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace Calranex.Utility
{
    public static class EmailNotifications
    {
        /// <summary>
        /// Sends the message to the recipients (separated by ; or ,) with the attachment when that
        /// file exists. False with the reason in pErrorMessage when sending fails.
        /// </summary>
        public static bool SendMail(string pSmtpServer, string pLogin, string pPassword, int pPort, string pRecipients,
            string pSubject, string pBody, string pFromAddress, string pAttachmentPath, ref string pErrorMessage,
            bool pUseSsl, bool pIsBodyHtml)
        {
            try
            {
                using (var pMessage = new MailMessage())
                using (var pClient = new SmtpClient(pSmtpServer, pPort))
                {
                    pMessage.From = new MailAddress(pFromAddress);
                    foreach (var pRecipient in pRecipients.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        pMessage.To.Add(pRecipient.Trim());
                    }
                    pMessage.Subject = pSubject;
                    pMessage.Body = pBody;
                    pMessage.IsBodyHtml = pIsBodyHtml;
                    if (!string.IsNullOrEmpty(pAttachmentPath) && File.Exists(pAttachmentPath))
                    {
                        pMessage.Attachments.Add(new Attachment(pAttachmentPath));
                    }
                    pClient.EnableSsl = pUseSsl;
                    if (!string.IsNullOrEmpty(pLogin))
                    {
                        pClient.Credentials = new NetworkCredential(pLogin, pPassword);
                    }
                    pClient.Send(pMessage);
                }
                return true;
            }
            catch (Exception ex)
            {
                pErrorMessage = ex.Message;
                return false;
            }
        }
    }
}
