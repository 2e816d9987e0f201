/*
 * Account controller that reads account records through an AccountMgr model, by name or by numeric
 * id, and lists all accounts; the nested controller lists database records through a DatabaseMgr.
 */
using ApplicationManager;
using IdServer.Model;
using ApplicationManager.JWTMiddleWare;
using StoreManager;
using System.Collections.Generic;
using System.Linq;

namespace IdServer
{
    public class AccountCtrl : IdServerBaseCtrl<Account>
    {
        public AccountCtrl() : base()
        {
            sessionInfo = default(SessionInfo);
            // The model assigned here backs get, get2 and the inherited set; adminQry does not use
            // it.
            model = new AccountMgr();
        }

        public List<Account> adminQry()
        {
            AccountMgr accountMgr = new AccountMgr();
            // A fresh manager is queried with no filter, so every account it returns comes back.
            return accountMgr.qry();
        }

        public string set2(Account account)
        {
            return set(account);
        }

        public Account get(string _accountName)
        {
            return model.get(_accountName);
        }
        public Account get2(int _accountId)
        {
            Filter filter = new Filter();
            // The filter text is built from the integer, e.g. 42 gives "accountId = 42"; when
            // nothing matches, FirstOrDefault yields null.
            filter.add(string.Format("accountId = {0}", _accountId));
            List<Account> accounts = model.qry(filter);
            return accounts.FirstOrDefault();
        }

        public class DatabaseCtrl : IdServerBaseCtrl<Database>
        {
            public DatabaseCtrl() : base()
            {
                sessionInfo = default(SessionInfo);
                model = new DatabaseMgr();
            }
            public List<Database> dbList()
            {
                return model.qry();
            }
        }
    }
}
