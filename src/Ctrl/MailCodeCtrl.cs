/*
 * Emails a stored reset code to its user. It loads the localized subject and body and checks the
 * session account, the username and that the supplied code matches the stored one, then sends the
 * body with the code inserted.
 */
using StoreManager;
using System.Linq;

namespace IdServer.Ctrl
{
  public class MailCodeCtrl : IdServerBaseCtrl<MailCode>
  {
    public string mailCode(MailCode _object)
    {
      string subject = StringCtrl.stringValue(sessionInfo, StringCtrl.RESET_PASSWORD_MAIL_SUBJECT);
      string body = StringCtrl.stringValue(sessionInfo, StringCtrl.RESET_PASSWORD_MAIL_BODY);

      var filter = new Filter();
      filter.add("accountId", "=", sessionInfo.accountId);

      AccountMgr accountMgr = new AccountMgr();
      Account account = accountMgr.qry(filter).FirstOrDefault();

      ErrorCtrl.assert(sessionInfo, account != null, (int)ErrorId.INVALID_SESSION_ACCOUNT_ID);

      IdentifierMgr identifierMgr = new IdentifierMgr();
      Identifier identifier = identifierMgr.get(_object.username);

      ErrorCtrl.assert(sessionInfo, (identifier != null), (int)ErrorId.INVALID_USERNAME);

      ResetCodeMgr resetCodeMgr = new ResetCodeMgr();
      ResetCode resetCode = resetCodeMgr.get(_object.username);

      ErrorCtrl.assert(sessionInfo, resetCode != null, (int)ErrorId.INVALID_RESET_CODE);
      ErrorCtrl.assert(sessionInfo, resetCode.code == _object.code, (int)ErrorId.INVALID_RESET_CODE);

      // The body is a format string, and its {0} placeholder receives the code, for example
      // 123456.
      body = string.Format(body, _object.code);

      MailCtrl.send(_object.username, subject, body);

      return "1";
    }
  }

}
