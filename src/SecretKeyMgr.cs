/*
 * Maps SecretKey rows in the SecretKey data object keyed by userName, one key per user. setParams
 * writes the key and then the secretKey value.
 */
using ApplicationManager;
using StoreManager;
using IdServer.Ctrl;

namespace IdServer
{
  public class SecretKeyMgr : IdMasterManager<SecretKey>
  {
    public SecretKeyMgr() { dataObj = "SecretKey"; }
    protected override void read(SecretKey _object)
    {
      _object.username= dbAdapter.String("username");
      _object.secretKey = dbAdapter.String("secretKey");
    }
    
    protected override void setParams(SecretKey _object)
    {
      setPrimaryKeys(_object);
      addParameter("secretKey", _object.secretKey);
    }

    protected override void setPrimaryKeys(SecretKey _object)
    {
      addPrimaryKey("userName", _object.username);
    }

    protected override void setPrimaryKeys(object _keys)
    {
      addPrimaryKey("userName", ((string)_keys));
    }
  }
}
