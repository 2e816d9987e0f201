/*
 * Looks up a localized text by numeric id in the strings XML file named by the xml-folder and
 * strings-xml-file settings. It tries the session language first and, if that gives no value,
 * reads the file again for the default language.
 */
using ApplicationManager;
using SharedClasses;
using System.Configuration;
using System.Linq;

namespace IdServer.Ctrl
{
  public static class StringCtrl
  {
    /// <summary>
    /// These ids select the reset-code mail subject and body used by MailCodeCtrl.
    /// </summary>
    public const int RESET_PASSWORD_MAIL_SUBJECT = 1;
    public const int RESET_PASSWORD_MAIL_BODY = 2;

    public static string stringValue(SessionInfo _sessionInfo, int _stringId)
    {
      var xmlPath = ConfigurationManager.AppSettings["xml-folder"] + "\\" + ConfigurationManager.AppSettings["strings-xml-file"];
      var strings = XMLStore.xmlToList(xmlPath, _sessionInfo.languageId);
      var str = strings.FirstOrDefault(x => x.key == _stringId);
      if (str.value == null)
      {
        str = XMLStore.xmlToList(xmlPath, WebHeaders.DEFAULT_LANGUAGE_ID).FirstOrDefault(x => x.key == _stringId);
      }
      return str.value;
    }
  }

}
