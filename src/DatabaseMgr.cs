/*
 * Maps Database objects to the Databases data object, keyed by dbName. read copies the columns
 * into the object, and setParams writes the key and then the remaining fields.
 */
using StoreManager;

namespace IdServer
{
  public class DatabaseMgr : IdMasterManager<Database>
  {
    public DatabaseMgr()  { dataObj = "Databases"; }
    protected override void setPrimaryKeys(object _keys)
    {
      this.addPrimaryKey("dbName", (string)_keys);
    }

    protected override void setPrimaryKeys(Database _object)
    {
      this.addPrimaryKey("dbName", _object.dbName);
    }

    protected override void read(Database _object)
    {
      _object.dbName = this.dbAdapter.String("dbName");
      _object.accountName = this.dbAdapter.String("accountName");
      // dbs and status are read with .Value, so a null in either column throws
      // InvalidOperationException.
      _object.dbs = this.dbAdapter.Short("dbs").Value;
      _object.host = this.dbAdapter.String("host");
      _object.schema = this.dbAdapter.String("schema");
      _object.status = this.dbAdapter.Short("status").Value;
    }
    
    protected override void setParams(Database _object)
    {
      setPrimaryKeys(_object);
      addParameter("accountName", _object.accountName);
      addParameter("dbs", _object.dbs);
      addParameter("status", _object.status);
      addParameter("host", _object.host);
      addParameter("schema", _object.schema);
    }
  }
}
