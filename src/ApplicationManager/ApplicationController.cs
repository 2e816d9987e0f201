using StoreManager;
using System;
using System.Collections.Generic;

namespace ApplicationManager
{
    public struct SessionInfo
    {
        public int accountId;
        public int userId;
        public int languageId;
    }

    // What WebManager asks of any controller, whatever the type of its records.
    public abstract class ApplicationController
    {
        public SessionInfo sessionInfo;

        internal abstract void start(SessionInfo _sessionInfo);
        internal abstract object setBody();
        internal abstract object getKey(object _key);
        internal abstract object deleteBody();
    }

    public abstract class ApplicationController<T> : ApplicationController where T : new()
    {
        protected BaseStoreManager<T> model;
        protected Filter filter;

        protected abstract int serviceId();
        public abstract void securityCheck(SessionInfo _sessionInfo, Structure.TrxType _trxType);
        protected abstract void ruleCheck(SessionInfo _sessionInfo, T _instance, Structure.TrxType _trxType);
        protected abstract void log(object _object, Structure.TrxType _trxType);
        protected abstract void logTLPRequest();
        protected abstract void logTLPResponse();
        protected abstract void updateLog(object _object, Structure.TrxType _trxType);

        public void setFilter(Filter _filter)
        {
            filter = _filter;
        }

        protected virtual string set(T _object)
        {
            return run(_object, Structure.TrxType.set, () => model.set(_object));
        }

        protected virtual List<T> qry()
        {
            return run(default(T), Structure.TrxType.qry, () => model.qry(filter));
        }

        public int delete(T _object)
        {
            return run(_object, Structure.TrxType.delete, () => model.delete(_object));
        }

        private R run<R>(T _object, Structure.TrxType _trxType, Func<R> _operation)
        {
            securityCheck(sessionInfo, _trxType);
            ruleCheck(sessionInfo, _object, _trxType);
            logTLPRequest();
            log(_object, _trxType);
            R result = _operation();
            updateLog(_object, _trxType);
            logTLPResponse();
            return result;
        }

        internal override void start(SessionInfo _sessionInfo)
        {
            sessionInfo = _sessionInfo;
            model?.setSessionInfo(_sessionInfo);
        }

        internal override object setBody()
        {
            return set(WebManager.deserialize<T>());
        }

        internal override object getKey(object _key)
        {
            securityCheck(sessionInfo, Structure.TrxType.get);
            return model.get(_key);
        }

        internal override object deleteBody()
        {
            return delete(WebManager.deserialize<T>());
        }
    }
}
