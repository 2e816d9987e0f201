/*
 * Sends mail through an SMTP client built from the smtp_* application settings. send uses the
 * default non-HTML body and the smtp_from sender.
 */
using SharedClasses;
using System.Configuration;

namespace IdServer.Ctrl
{
  public static class MailCtrl
  {
    public static SMTP getSMTP(bool _isBodyHtml = false)
    {
      // int.Parse throws when smtp_port is missing or is not a number.
      var port = ConfigurationManager.AppSettings["smtp_port"];

      var smtp = new SMTP(ConfigurationManager.AppSettings["smtp_username"], ConfigurationManager.AppSettings["smtp_password"],
            ConfigurationManager.AppSettings["smtp_host"], int.Parse(port), _isBodyHtml, true);

      return smtp;
    }

    public static void send(string _email, string _subject, string _body)
    {
      var smtp = getSMTP();

      smtp.sendEmail(ConfigurationManager.AppSettings["smtp_from"], _email, _subject,
                _body, "", "", null);
    }
  }
}
