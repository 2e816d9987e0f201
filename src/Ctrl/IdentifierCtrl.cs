/*
 * Manages login identifiers and issues tokens. set creates a missing identifier and generates its
 * secret key, and check and fullCheck test a username or credentials. The sign-in methods verify
 * credentials, build claims, get an access token and a refresh token from JWTCtrl, and store the
 * refresh token through TokenMgr. signIn3 and signIn4 also write a SignInLog row, and only signIn3
 * enforces account status, maintenance mode, black-listing and password expiry.
 */
using SharedClasses;
using StoreManager;
using ApplicationManager.JWTMiddleWare;
using System.Security.Claims;
using System.Configuration;
using System;
using System.Linq;

namespace IdServer.Ctrl
{
  public class IdentifierCtrl : IdServerBaseCtrl<Identifier>
  {
    public IdentifierCtrl()
    {
      // Every lookup and save in this class goes through this IdentifierMgr, keyed by username.
      model = new IdentifierMgr();
    }

    /// <summary>
    /// Saves directly through the manager and skips the creation rules in set.
    /// </summary>
    public string set2(Identifier _object) { return model.set(_object); }

    /// <summary>
    /// An existing identifier is not rewritten. In both cases a secret key is generated for the
    /// username and "1" is returned.
    /// </summary>
    protected override string set(Identifier _object)
    {
      var identifier = model.get(_object.username);

      if (identifier is null)
      {
        // A new identifier gets passwordLastSet set to now. With an expiry period of 30 days, it
        // also gets an expiry date 30 days ahead.
        _object.passwordLastSet = System.DateTime.Now;

        if (_object.passwordExpiryDays is > 0)
          _object.passwordExpiresAt = System.DateTime.Now.AddDays(_object.passwordExpiryDays.Value);

        base.set(_object);
      }

      //default SecretKey
      var secretKeyCtrl = new SecretKeyCtrl();
      secretKeyCtrl.generateSecretKey(_object.username);
      
      return "1";
    }

    public Identifier get(string _userName)
    {
      return model.get(_userName);
    }

    public void check(string _email)
    {
      var identifier = model.get(_email);
      if (identifier != null) { throw new System.Exception(ErrorCtrl.errorMsg(sessionInfo, (int)ErrorId.USERNAME_IN_USE)); }
    }
    
    public void fullCheck(string _email, string _password)
    {
      Identifier identifier = model.get(_email);
      // A missing user and a wrong password give the same error id.
      ErrorCtrl.assert(sessionInfo, (identifier != null && identifier.password == _password), (int)ErrorId.INVALID_USERNAME_OR_PASSWORD);
    }

    /// <summary>
    /// _claims is a flat comma list of type,value pairs. For example, "accountId,7,role,admin"
    /// gives two claims, accountId=7 and role=admin.
    /// </summary>
    public JWT signIn4(string _email, string _password, string _claims)
    {
      Identifier identifier = model.get(_email);
      ErrorCtrl.assert(sessionInfo, (identifier != null && identifier.password == _password), (int)ErrorId.INVALID_USERNAME_OR_PASSWORD);

      var jwtView = new JWTView();

      var clArray = _claims.Split(',');
      // Integer division drops an unpaired last element, so five parts give two claims.
      var claimLen = clArray.Length / 2;
      var claimArray = new Claim[claimLen];

      for (var i = 0; i < claimLen; i++)
      {
        claimArray[i] = new Claim(clArray[2 * i], clArray[2 * i + 1]);
      }

      jwtView.accessToken = JWTCtrl.generateJwtToken(claimArray, false);
      jwtView.refreshToken = JWTCtrl.generateJwtToken(claimArray, true);
      TokenMgr tokenModel = new TokenMgr();
      // Only the refresh token is stored, keyed by its own string, with bl set to false.
      Token token = new Token { id = jwtView.refreshToken, bl = false };
      tokenModel.set(token);

      // A sign-in is logged only when the claims include accountId. Convert.ToInt32 throws on a
      // non-numeric value.
      var accountIdString = claimArray.FirstOrDefault(y => y.Type == "accountId")?.Value;

      if (accountIdString is not null)
      {
        var accountId = Convert.ToInt32(accountIdString);
        var signIn = new SignInLog { accountId = accountId, userName = _email, signInDT = DateTime.Now, app = (short)App.MobileApp };
        SignInLogMgr signInLogMgr = new SignInLogMgr();
        signInLogMgr.set(signIn);
      }

      return jwtView;
    }

    /// <summary>
    /// Web sign-in with the full checks, run in this order: the account exists, its status is 1,
    /// maintenance mode is not "on", the credentials match, and the user is not black-listed.
    /// </summary>
    public JWT signIn3(int _accountId, int _userId, string _email, string _password)
    {
      // verify account
      AccountCtrl accountCtrl = new AccountCtrl();
      Account account = accountCtrl.get2(_accountId);
      ErrorCtrl.assert(sessionInfo, (account != null), (int)ErrorId.INVALID_SESSION_ACCOUNT_ID);
      ErrorCtrl.assert(sessionInfo, account.status == 1, (int)ErrorId.INACTIVE_ACCOUNT);
      // Any Maintenance_Mode value other than "on", including a missing setting, lets sign-in
      // continue.
      ErrorCtrl.assert(sessionInfo, ConfigurationManager.AppSettings["Maintenance_Mode"] != "on", (int)ErrorId.MAINTENANCE_MODE);

      // verify username and password
      Identifier identifier = model.get(_email);
      ErrorCtrl.assert(sessionInfo, (identifier != null && identifier.password == _password), (int)ErrorId.INVALID_USERNAME_OR_PASSWORD);
      // A null blackListed counts as not black-listed.
      ErrorCtrl.assert(sessionInfo, identifier.blackListed != true, (int)ErrorId.USERNAME_BLACK_LISTED);

      // An expired password is flagged and saved once. Tokens are still issued, and the flag is
      // returned in forcePasswordReset.
      if (identifier.forcePasswordReset == false && identifier.passwordExpiresAt != null && identifier.passwordExpiresAt <= System.DateTime.Now)
      {
        identifier.forcePasswordReset = true;
        model.set(identifier);
      }

      // if true, return JWT, else return exception
      JWTView jwtView = new JWTView();
      // dbe, dbs and downtimeResource come from the account row, and a null downtimeResource
      // becomes "false".
      Claim[] claimArray =
      { new Claim("acc", _accountId.ToString()),
        new Claim("usr", _userId.ToString()),
        new Claim("dbe", account.dbe.ToString()),
        new Claim("dbs", account.dbs.ToString()),
        new Claim("downtimeResource", account.downtimeResource == true ? "true" : "false")
      };

      jwtView.accessToken = JWTCtrl.generateJwtToken(claimArray, false);
      jwtView.refreshToken = JWTCtrl.generateJwtToken(claimArray, true);
      jwtView.companyName = account.companyName;

      TokenMgr tokenModel = new TokenMgr();
      Token token = new Token { id = jwtView.refreshToken, bl = false };
      tokenModel.set(token);

      // save login
      var signIn = new SignInLog { accountId = _accountId, userName = _email, signInDT = DateTime.Now, app = (short)App.WebApp };
      SignInLogMgr signInLogMgr = new SignInLogMgr();
      signInLogMgr.set(signIn);

      jwtView.forcePasswordReset = identifier.forcePasswordReset;
      
      return jwtView;
    }

    /// <summary>
    /// Checks only that the account exists and the credentials match. The claims hold just acc and
    /// usr, and no sign-in log is written.
    /// </summary>
    public JWT signIn2(int _accountId, string _email, string _password, int _userId)
    {
      // verify account
      AccountCtrl accountCtrl = new AccountCtrl();
      Account account = accountCtrl.get2(_accountId);
      ErrorCtrl.assert(sessionInfo, (account != null), (int)ErrorId.INVALID_SESSION_ACCOUNT_ID);

      // verify username and password
      Identifier identifier = model.get(_email);
      ErrorCtrl.assert(sessionInfo, (identifier != null && identifier.password == _password), (int)ErrorId.INVALID_USERNAME_OR_PASSWORD);

      // if true, return JWT, else return exception
      JWTView jwtView = new JWTView();

      Claim[] claimArray = { new Claim("acc", _accountId.ToString()), new Claim("usr", _userId.ToString()) };

      jwtView.accessToken = JWTCtrl.generateJwtToken(claimArray, false);
      jwtView.refreshToken = JWTCtrl.generateJwtToken(claimArray, true);
      jwtView.companyName = account.companyName;

      TokenMgr tokenModel = new TokenMgr();
      Token token = new Token { id = jwtView.refreshToken, bl = false };
      tokenModel.set(token);

      return jwtView;
    }

    /// <summary>
    /// Delegates to the base query, and qry2 makes it callable from outside.
    /// </summary>
    protected override System.Collections.Generic.List<Identifier> qry()
    {
      return base.qry();
    }

    public System.Collections.Generic.List<Identifier> qry2()
    {
      return qry();
    }
  }
}
