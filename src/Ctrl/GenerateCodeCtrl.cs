/*
 * Creates a password reset code for an existing username. A six-digit number from the
 * cryptographic random generator is stored through ResetCodeMgr with a one-hour UTC validity and
 * returned to the caller.
 */
using StoreManager;
using System;
using System.Security.Cryptography;

namespace IdServer.Ctrl
{
  public class GenerateCodeCtrl : IdServerBaseCtrl<PasswordControl>
  {
    public ResetCode generate(PasswordControl _object)
    {
      IdentifierMgr identifierMgr = new IdentifierMgr();

      Identifier identifier = identifierMgr.get(_object.username);
      ErrorCtrl.assert(sessionInfo, (identifier != null), (int)ErrorId.INVALID_USERNAME);
     
      var randomCode = secureRandom(100000, 999999);

      // validTo is in UTC so that ResetPWCtrl.reset can compare it with UtcNow.
      ResetCode resetCode = new ResetCode { userName = _object.username, validTo = System.DateTime.UtcNow.AddHours(1), code = randomCode };
      var resetCodeMgr = new ResetCodeMgr();
      resetCodeMgr.set(resetCode);

      return resetCode;
    }

    private static int secureRandom(int _min, int _max)
    {
      var bytes = new byte[4];
      using (var rng = RandomNumberGenerator.Create())
      {
        rng.GetBytes(bytes);
      }
      var value = BitConverter.ToUInt32(bytes, 0);
      // The remainder keeps the result in [_min, _max). With 100000 and 999999 the code falls
      // between 100000 and 999998.
      return _min + (int)(value % (uint)(_max - _min));
    }
  }
}
