/*
 * Maps Registration objects to and from the Registration store, with recordId as the primary key.
 * read copies seven columns from the adapter's current row. setParams registers the key through
 * the Registration overload and then the six other columns, which are the same ones read.
 */
using ApplicationManager;
using StoreManager;
using System;

namespace IdServer
{
    public class RegistrationMgr : IdMasterManager<Registration>
    {
        public RegistrationMgr()
        {
            dataObj = "Registration";
        }

        protected override void setPrimaryKeys(object _keys)
        {
            // _keys is passed on uncast, unlike the string cast in AccountMgr, so a key of any
            // type reaches addPrimaryKey.
            addPrimaryKey("recordId", _keys);
        }

        protected override void setPrimaryKeys(Registration _object)
        {
            // This call passes an extra false argument that the object-key overload does not pass.
            addPrimaryKey("recordId", _object.recordId, false);
        }

        protected override void read(Registration _object)
        {
            _object.recordId = dbAdapter.Integer("recordId");
            _object.firstName = dbAdapter.String("firstName");
            _object.lastName = dbAdapter.String("lastName");
            _object.accountName = dbAdapter.String("accountName");
            _object.companyName = dbAdapter.String("companyName");
            _object.phoneNumber = dbAdapter.String("phoneNumber");
            _object.email = dbAdapter.String("email");
        }

        protected override void setParams(Registration _object)
        {
            this.setPrimaryKeys(_object);
            addParameter("firstName", _object.firstName);
            addParameter("lastName", _object.lastName);
            addParameter("accountName", _object.accountName);
            addParameter("companyName", _object.companyName);
            addParameter("phoneNumber", _object.phoneNumber);
            addParameter("email", _object.email);
        }
    }
}
