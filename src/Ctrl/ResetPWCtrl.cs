/*
 * Sets a new password from a reset code. The username must exist, and the stored code must match
 * and still be valid. The code is then deleted and the identifier is saved with the new password,
 * a cleared forced-reset flag and, for a positive expiry period, a fresh expiry date.
 */
using StoreManager;

namespace IdServer.Ctrl
{
  public class ResetPWCtrl : IdServerBaseCtrl<ResetPW>
  {
    public ResetPWCtrl()
    {
    }

    public string reset(ResetPW _object)
    {
      IdentifierMgr identifierMgr = new IdentifierMgr();

      Identifier identifier = identifierMgr.get(_object.username);

      ErrorCtrl.assert(sessionInfo, (identifier != null), (int)ErrorId.INVALID_USERNAME);

      ResetCodeMgr resetCodeMgr = new ResetCodeMgr();

      ResetCode resetCode = resetCodeMgr.get(_object.username);
      
      ErrorCtrl.assert(sessionInfo, (resetCode != null), (int)ErrorId.INVALID_RESET_CODE);
      ErrorCtrl.assert(sessionInfo, (resetCode.code == _object.code), (int)ErrorId.INVALID_RESET_CODE);
      // validTo was written in UTC, so it is compared with UtcNow. A code made at 10:00 UTC is
      // rejected from 11:00 UTC onward.
      ErrorCtrl.assert(sessionInfo, (resetCode.validTo > System.DateTime.UtcNow), (int)ErrorId.RESET_CODE_EXPIRED);
      
      identifier.password = _object.password;
      identifier.forcePasswordReset = false;

      if (identifier.passwordExpiryDays is > 0)
      {
        identifier.passwordExpiresAt = System.DateTime.Now.AddDays(identifier.passwordExpiryDays.Value);
      }

      // Removes the used code, so a later reset needs a newly generated one.
      resetCodeMgr.delete(resetCode);
      return identifierMgr.set(identifier);
    }
  }
}
