/*
 * Maps ResetCode rows with userName as the only key, giving one code row per user.
 * GenerateCodeCtrl writes the row, MailCodeCtrl and ResetPWCtrl read it, and ResetPWCtrl deletes
 * it after use.
 */
using StoreManager;

namespace IdServer
{
  public class ResetCodeMgr : IdMasterManager<ResetCode>
  {
    public ResetCodeMgr()  { dataObj = "ResetCode"; }
    protected override void setPrimaryKeys(object _keys)
    {
      addPrimaryKey("userName", (string)_keys);
    }

    protected override void setPrimaryKeys(ResetCode _object)
    {
      addPrimaryKey("userName", _object.userName);
    }

    protected override void read(ResetCode _object)
    {
      _object.userName = dbAdapter.String("userName");
      // code and validTo are read with .Value, so neither may be null.
      _object.code = dbAdapter.Integer("code").Value;
      _object.validTo = dbAdapter.Date("validTo").Value;
    }

    protected override void setParams(ResetCode _object)
    {
      setPrimaryKeys(_object);
      addParameter("code", _object.code);
      addParameter("validTo", _object.validTo);
    }
  }
}
