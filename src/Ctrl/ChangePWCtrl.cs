/*
 * Changes a password after matching the old one. The identifier is loaded by username, oldPW must
 * equal the stored password, and then newPW is saved with the forced-reset flag cleared and, if
 * needed, a fresh expiry date.
 */
namespace IdServer.Ctrl
{
  public class ChangePWCtrl : IdServerBaseCtrl<ChangePW>
  {
    public ChangePWCtrl()
    {
    }

    protected override string set(ChangePW _object)
    {
      var identifierMgr = new IdentifierMgr();

      var identifier = identifierMgr.get(_object.username);
      // Existence is checked first because the next line reads identifier.password.
      ErrorCtrl.assert(sessionInfo, (identifier != null), (int)ErrorId.INVALID_USERNAME);
      ErrorCtrl.assert(sessionInfo, identifier.password == _object.oldPW, (int)ErrorId.INVALID_USERNAME_OR_PASSWORD);
      identifier.password = _object.newPW;
      identifier.forcePasswordReset = false;

      // If passwordExpiryDays is 90, passwordExpiresAt becomes now plus 90 days. Null, zero or a
      // negative value leaves the stored expiry date unchanged.
      if (identifier.passwordExpiryDays is > 0)
      {   
        identifier.passwordExpiresAt = System.DateTime.Now.AddDays(identifier.passwordExpiryDays.Value);
      }
      
      return identifierMgr.set(identifier);
    }
  }

}
