/*
 * Holds the data classes and enums shared by the controllers and managers. It also holds
 * IdentifierMgr, which maps Identifier to the Identifier data object keyed by userName. ResetCode,
 * Token and SignInLog are the rows written during reset and sign-in, and ErrorId supplies the ids
 * passed to ErrorCtrl.
 */
using StoreManager;
using System;
using ApplicationManager.JWTMiddleWare;
using System.Security.Claims;
using SharedClasses;

namespace IdServer
{
  /// <summary>
  /// Pairs a username with a device and a verification id. IdentityVerificationMgr stores it under
  /// username and device.
  /// </summary>
  public class IdentityVerification
  {
    public string username;
    public VerificationDevice verificationDevice;
    public string verificationId;
  }

  public class IdentifierMgr : IdMasterManager<Identifier>
  {
    public IdentifierMgr()  { dataObj = "Identifier";  }

    protected override void setPrimaryKeys(object _keys)
    {
      addPrimaryKey("userName", (string)_keys);
    }

    protected override void setPrimaryKeys(Identifier _object)
    {
      addPrimaryKey("userName", _object.username);
    }

    protected override void read(Identifier _object)
    {
      _object.username = dbAdapter.String("username");
      _object.password = dbAdapter.String("password");
      _object.blackListed = dbAdapter.Bool("blackListed");
      _object.passwordLastSet = this.dbAdapter.Date("passwordLastSet");
      _object.passwordExpiresAt = dbAdapter.Date("passwordExpiresAt");
      // forcePasswordReset must not be null in the store, because .Value throws on null.
      // blackListed and the dates stay nullable.
      _object.forcePasswordReset = dbAdapter.Bool("forcePasswordReset").Value;
      _object.passwordExpiryDays = dbAdapter.Integer("passwordExpiryDays");
    }

    protected override void setParams(Identifier _object)
    {
      setPrimaryKeys(_object);
      addParameter("password", _object.password);
      addParameter("blackListed", _object.blackListed);
      addParameter("passwordLastSet", _object.passwordLastSet);
      addParameter("passwordExpiresAt", _object.passwordExpiresAt);
      addParameter("forcePasswordReset", _object.forcePasswordReset);
      addParameter("passwordExpiryDays", _object.passwordExpiryDays);
    }
  }

  public class Registration
  {
    public int? recordId;
    public string firstName;
    public string lastName;
    public string accountName;
    public string companyName;
    public string phoneNumber;
    public string email;
  }

  public class Database
  {
    public string dbName { get; set; }
    public string accountName { get; set; }
    public short status { get; set; }
    public short dbs { get; set; }
    public string host { get; set; }
    public string schema { get; set; }
  }

  public class Account
  {
    public int accountId;
    public string accountName;
    public string companyName;
    public bool trial;
    public short status;
    public short languageId { get; set; }
    public bool timeAttendance;
    public bool? downtimeResource { get; set; }
    public string api { get; set; }
    public short dbe { get; set; }
    public short dbs { get; set; }
    public string host { get; set; }
    public string schema { get; set; }
    public int? deployAccountId { get; set; }
  }

  /// <summary>
  /// passwordExpiryDays drives passwordExpiresAt. The controllers set the expiry to now plus that
  /// many days when the value is positive, and signIn3 turns on forcePasswordReset once that date
  /// has passed.
  /// </summary>
  public class Identifier
  {
    public string username { get; set; }
    public string password { get; set; }
    public bool? blackListed { get; set; }
    public DateTime? passwordLastSet { get; set; }
    public DateTime? passwordExpiresAt { get; set; }
    public bool forcePasswordReset { get; set; }
    public int? passwordExpiryDays { get; set; }

  }

  /// <summary>
  /// There is one reset code per username, and validTo is set in UTC one hour after creation.
  /// </summary>
  public class ResetCode
  {
    public string userName;
    public int code;
    public DateTime validTo;
  }

  /// <summary>
  /// id holds the refresh token string, and the sign-in methods store it with bl false.
  /// </summary>
  public class Token
  {
    public string id;
    public bool bl;
  }

  public class SignInLog
  {
    public int? logId;
    public string userName;
    public int accountId;
    public DateTime signInDT;
    public short? app; // 1: web ; 2: mobile
  }

  /// <summary>
  /// Stored in SignInLog.app as a short: signIn3 writes WebApp and signIn4 writes MobileApp.
  /// </summary>
  public enum App { WebApp = 1, MobileApp =2}
  public class SecretKey
  {
    public string username { get; set; }
    public string secretKey { get; set; }
  }

  public class ErrorMsg
  {
    public int errorId;
    public short languageId;
    public string errorMsg;
  }

  /// <summary>
  /// These values are cast to int at every ErrorCtrl call, so changing a number changes the id each
  /// of those calls passes.
  /// </summary>
  public enum ErrorId
  {
    MAINTENANCE_MODE = 100,
    INACTIVE_ACCOUNT = 101,
    INVALID_USERNAME_OR_PASSWORD = 103,
    INVALID_SESSION_USER_ID = 104,
    INVALID_SESSION_ACCOUNT_ID = 105,
    USERNAME_BLACK_LISTED = 111,
    INACTIVE_USER_ERROR = 301,
    UNKNOWN_TOKEN = 307,
    BLACK_LISTED_TOKEN = 308,
    UNKNOWN_REFRESH_TOKEN = 309,
    INVALID_USERNAME = 404, // doesn't exist
    USER_DELETION_ONLY_SUPER_USER = 406,
    USER_DELETION_ONLY_USER = 407,
    ROW_DUPLICATE = 408,
    INVALID_EMAIL_ATTACHMENT = 413,
    USERNAME_EDIT_NOT_ALLOWED = 416,
    USERNAME_IN_USE = 417,
    INVALID_RESET_CODE = 418,
    RESET_CODE_EXPIRED = 419,
  }

  public enum RenewTokenStatus { SUCCESS = 1, UNKNOWN_TOKEN = 2, BACK_LISTED_TOKEN = 3 };
}
