/*
 * Maps ErrorMsg rows keyed by the pair errorId and languageId, so each error has one text per
 * language. Key lookups take an int array {errorId, languageId}, and the second constructor also
 * hands a session to the base manager.
 */
using ApplicationManager;
using StoreManager;

namespace IdServer.Model
{
  public class ErrorMsgMgr : IdMasterManager<ErrorMsg>
  {
    public ErrorMsgMgr() { dataObj = "ErrorMsg"; }
    public ErrorMsgMgr(SessionInfo sessionInfo) : this()
    {
      base.setSessionInfo(sessionInfo);
    }

    protected override void setPrimaryKeys(object _keys)
    {
      // Index 0 must be the error id and index 1 the language id.
      this.addPrimaryKey("errorId", ((int[])_keys)[0]);
      this.addPrimaryKey("languageId", ((int[])_keys)[1]);
    }

    protected override void setPrimaryKeys(ErrorMsg _object)
    {
      this.addPrimaryKey("errorId", _object.errorId);
      this.addPrimaryKey("languageId", _object.languageId);
    }

    protected override void read(ErrorMsg _object)
    {
      _object.errorId = base.dbAdapter.Integer("errorId").Value;
      _object.languageId = base.dbAdapter.Short("languageId").Value;
      _object.errorMsg = base.dbAdapter.String("errorMsg");
    }

    protected override void setParams(ErrorMsg _object)
    {
      setPrimaryKeys(_object);
      addParameter("errorMsg", _object.errorMsg);
    }
  }
}
