/*
 * Base for managers that use the master store: each instance gets its own SqlAdapter, connected
 * with the MasterStoreConnectionString app setting.
 */
using ApplicationManager;
using StoreManager;
using System.Configuration;
using System.Web;

namespace IdServer
{
    public abstract class IdMasterManager<T> : BaseStoreManager<T> where T : new()
    {
        public IdMasterManager()
        {
            dbAdapter = new SqlAdapter();
            dbAdapter.setConnectionString(System.Configuration.ConfigurationManager.AppSettings["MasterStoreConnectionString"]);
        }

        /// <summary>
        /// Left empty, so these managers ignore any session info handed to them.
        /// </summary>
        public override void setSessionInfo(SessionInfo _sessionInfo)
        {
        }
    }
}
