/*
 * Fills in missing one-time-password secrets in bulk: every identifier is checked against the
 * stored secret keys, and any username without one gets a newly generated key.
 */
using ApplicationManager;
using IdServer;
using IdServer.Model;
using StoreManager;
using System.Collections.Generic;
using System.Linq;

namespace SyreNia.Authorization.Utilities
{
    public class BatchSecretKeyCtrl : IdServerBaseCtrl<Identifier>
    {
        public string set2()
        {
            // Exposes the protected set; the argument is ignored there, so null is passed.
            return set(null);
        }
        protected override string set(Identifier _object)
        {
            List<Identifier> identifiers = new IdentifierMgr().qry();
            SecretKeyMgr secretKeyMgr = new SecretKeyMgr();
            // Both lists are loaded once up front; keys created in the loop are not added to
            // secrets, so a username listed twice among identifiers gets set called twice.
            List<SecretKey> secrets = secretKeyMgr.qry();
            foreach (Identifier identifier in identifiers)
            {
                SecretKey existingSecret = secrets.FirstOrDefault(x => x.username == identifier.username);
                if (existingSecret == null)
                {                    
                    existingSecret = new SecretKey() 
                    {
                        username = identifier.username,
                        secretKey = SecretKeyCtrl.generateOtpSecret()
                    };
                    secretKeyMgr.set(existingSecret);                    
                }
            }

            return null;
        }
    }
}
