using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace SharedClasses
{
    public class SMTP
    {
        private readonly SmtpClient client;
        private readonly bool isBodyHtml;

        public SMTP(string _username, string _password, string _host, int _port, bool _isBodyHtml, bool _enableSsl)
        {
            client = new SmtpClient(_host, _port)
            {
                Credentials = new NetworkCredential(_username, _password),
                EnableSsl = _enableSsl
            };
            isBodyHtml = _isBodyHtml;
        }

        public void sendEmail(string _from, string _to, string _subject, string _body, string _cc, string _bcc, List<Attachment> _attachments)
        {
            using (var message = new MailMessage(_from, _to, _subject, _body) { IsBodyHtml = isBodyHtml })
            {
                if (!string.IsNullOrEmpty(_cc))
                {
                    message.CC.Add(_cc);
                }
                if (!string.IsNullOrEmpty(_bcc))
                {
                    message.Bcc.Add(_bcc);
                }
                _attachments?.ForEach(message.Attachments.Add);
                client.Send(message);
            }
        }
    }
}
