/*
 * Base controller for the identity server types: it fixes the service id at 0 and overrides the
 * security, rule and logging hooks with empty bodies, so derived controllers run those steps
 * without effect.
 */
using ApplicationManager;
using StoreManager;

namespace IdServer
{
    public class IdServerBaseCtrl<T> : ApplicationController<T> where T : new()
    {
        protected override int serviceId()
        {
            return 0;
        }

        public override void securityCheck(SessionInfo _sessionInfo, Structure.TrxType trxType)
        {
        }


        protected override void ruleCheck(SessionInfo _sessionInfo, T _instance, Structure.TrxType _accessType)
        {
        }

        protected virtual string masterKey(object _object)
        { 
            if (model != null)
            {
                // Defers to the model's master reference for the object; returns null when no
                // model has been assigned.
                return model.masterRef(_object);
            }
            return null;
        }

        protected override void log(object _object, Structure.TrxType trxType)
        {
        }
        protected override void logTLPRequest()
        {
        }
        protected override void logTLPResponse()
        {
        }
        protected override void updateLog(object _object, Structure.TrxType trxType)
        {
        }
    }
}
