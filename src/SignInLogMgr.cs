/*
 * Records sign-ins in the SignInLog data object with logId as the key. The sign-in controllers
 * create entries with logId left null, and getPrimaryKeys reports just that one key value.
 */
using StoreManager;

namespace IdServer
{
  public class SignInLogMgr : IdMasterManager<SignInLog>
  {
    public SignInLogMgr() { dataObj = "SignInLog"; }
    protected override void read(SignInLog _object)
    {
      // logId, accountId and signInDT must be present when reading, while app may be null.
      _object.logId = dbAdapter.Integer("logId").Value;
      _object.accountId = dbAdapter.Integer("accountId").Value;
      _object.userName = dbAdapter.String("userName");
      _object.signInDT = dbAdapter.Date("signInDT").Value;
      _object.app = dbAdapter.Short("app");
    }
    
    protected override void setParams(SignInLog _object)
    {
      setPrimaryKeys(_object);
      addParameter("accountId", _object.accountId);
      addParameter("userName", _object.userName);
      addParameter("signInDT", _object.signInDT);
      addParameter("app", _object.app);
    }

    protected override void setPrimaryKeys(object _keys)
    {
      addPrimaryKey("logId", (int)_keys, false);
    }

    protected override void setPrimaryKeys(SignInLog _object)
    {
      addPrimaryKey("logId", _object.logId, false);
    }

    /// <summary>
    /// Returns a one-element array holding logId, which is null for an entry created by the sign-in
    /// methods.
    /// </summary>
    public override object[] getPrimaryKeys(SignInLog _object)
    {
      return new object[] { _object.logId };
    }
  }
}
