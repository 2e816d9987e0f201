/*
 * Maps Account objects to and from the Accounts store through the operations inherited from
 * IdMasterManager. The account name is the primary key, set by both setPrimaryKeys overloads. read
 * copies fourteen columns from the adapter's current row into an Account. setParams registers that
 * key first and then the other thirteen columns as parameters, so the columns written and the
 * columns read are the same set.
 */
using ApplicationManager;
using StoreManager;
using System;
using System.Web;

namespace IdServer
{
    public class AccountMgr : IdMasterManager<Account>
    {
        public AccountMgr()
        {
            dataObj = "Accounts";
        }

        #region ------- STORE OPERATIONS --------
        protected override void setPrimaryKeys(object _keys)
        {
            // The raw key is cast to string, so passing any other type throws InvalidCastException
            // before a key is added; a null key casts to a null string.
            addPrimaryKey("accountName", (string)_keys);
        }

        protected override void setPrimaryKeys(Account _object)
        {
            addPrimaryKey("accountName", _object.accountName);
        }

        protected override void read(Account _object)
        {
            _object.accountName = dbAdapter.String("accountName");
            // accountId, languageId, dbe, dbs, trial, timeAttendance, status and downtimeResource
            // are cast to non-nullable types, while deployAccountId is assigned with no cast.
            _object.accountId = (int)(dbAdapter.Integer("accountId"));
            _object.deployAccountId = dbAdapter.Integer("deployAccountId");
            _object.languageId = (short)(dbAdapter.Short("languageId"));
            _object.dbe = (short)(dbAdapter.Short("dbe"));
            _object.dbs = (short)(dbAdapter.Short("dbs"));
            _object.companyName = dbAdapter.String("companyName");
            _object.trial = (bool)(dbAdapter.Bool("trial"));
            _object.timeAttendance = (bool)(dbAdapter.Bool("timeAttendance"));
            _object.status = (short)(dbAdapter.Short("status"));
            _object.downtimeResource = (bool)dbAdapter.Bool("downtimeResource");
            _object.api = dbAdapter.String("api");
            _object.host = dbAdapter.String("host");
            _object.schema = dbAdapter.String("schema");
        }

        protected override void setParams(Account _object)
        {
            // The key goes in first through the Account overload, so accountName is always among
            // the parameters before the other twelve are added.
            this.setPrimaryKeys(_object);
            addParameter("accountId", _object.accountId);
            addParameter("languageId", _object.languageId);
            addParameter("trial", _object.trial);
            addParameter("dbe", _object.dbe);
            addParameter("dbs", _object.dbs);
            addParameter("status", _object.status);
            addParameter("timeAttendance", _object.timeAttendance);
            addParameter("companyName", _object.companyName);
            addParameter("downtimeResource", _object.downtimeResource);
            addParameter("api", _object.api);
            addParameter("host", _object.host);
            addParameter("schema", _object.schema);
            addParameter("deployAccountId", _object.deployAccountId);
        }
        #endregion
    }
}
