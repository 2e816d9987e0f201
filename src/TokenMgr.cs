/*
 * Stores refresh tokens keyed by the token string itself, with the bl flag as the only other
 * column. The sign-in methods add each refresh token with bl false.
 */
using StoreManager;


namespace IdServer
{
  public class TokenMgr : IdMasterManager<Token>
  {
    public TokenMgr()  { dataObj = "Token";  }
    protected override void setPrimaryKeys(object _keys)
    {
      addPrimaryKey("id", (string)_keys);
    }

    protected override void setPrimaryKeys(Token _object)
    {
      addPrimaryKey("id", _object.id);
    }

    protected override void read(Token _object)
    {
      _object.id = dbAdapter.String("id");
      _object.bl = dbAdapter.Bool("bl").Value;
    }

    protected override void setParams(Token _object)
    {
      setPrimaryKeys(_object);
      addParameter("bl", _object.bl);
    }
  }
}
