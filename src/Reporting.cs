/*
 * Builds sign-in reports from the sign-in log. SignInUserSummaryCtrl counts log entries per
 * account and user name and attaches account names, SignInAccountSummaryCtrl folds those user
 * counts into per-account totals, and both sort their lists by count with the same comparison
 * pattern. SignInLogCtrl returns the filtered log entries themselves.
 */
using ApplicationManager;
using IdServer.Model;
using StoreManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IdServer
{
    public class SignInAccountSummary
    {
        public int accountId { get; set; }
        public string accountName { get; set; }
        public int count { get; set; }
    }

    public class SignInUserSummary
    {
        public int accountId { get; set; }
        public string accountName { get; set; }
        public string userName { get; set; }
        public int count { get; set; }
    }

    public class SignInUserSummaryCtrl : IdServerBaseCtrl<SignInUserSummary>
    {
        /// <summary>
        /// Orders by count only: counts 3 and 5 return less, 5 and 3 return greater, equal counts
        /// return equal.
        /// </summary>
        public static DataStructure.Compare countCompare(object _object1, object _object2)
        {
            SignInUserSummary item1 = (SignInUserSummary)_object1;
            SignInUserSummary item2 = (SignInUserSummary)_object2;

            if (item1.count <= item2.count)
            {
                if (item1.count >= item2.count)
                {
                    return DataStructure.Compare.equal;
                }

                return DataStructure.Compare.less;
            }

            return DataStructure.Compare.greater;
        }

        public List<object> qry(Filter _filter)
        {
            // Runs before the log query, which reads the inherited filter field rather than the
            // parameter.
            setFilter(_filter);
            SignInLogMgr signInLogMgr = new SignInLogMgr();
            List<SignInLog> signInLogs = signInLogMgr.qry(filter);
            AccountMgr accountMgr = new AccountMgr();
            // All accounts are loaded once and searched in memory for each new group, rather than
            // queried per log entry.
            List<Account> accounts = accountMgr.qry();
            List<SignInUserSummary> summaries = new List<SignInUserSummary>();
            foreach (SignInLog log in signInLogs)
            {
                // The grouping key is account id plus user name compared ignoring case, so "Bob"
                // and "bob" on account 1 share one row that keeps the casing seen first.
                SignInUserSummary summary = summaries.FirstOrDefault(x => x.accountId == log.accountId && string.Equals(x.userName,log.userName,StringComparison.OrdinalIgnoreCase));
                
                if (summary == null)
                {
                    // An account id with no matching account leaves accountName null instead of
                    // failing.
                    Account account = accounts.FirstOrDefault(x => x.accountId == log.accountId);
                    summary = new SignInUserSummary() {
                        accountId = log.accountId,
                        accountName = account?.accountName,
                        count = 1,
                        userName = log.userName
                    };
                    summaries.Add(summary);
                }
                else
                {
                    summary.count++;
                }
            }
            // Sorted in place with countCompare, passing Compare.greater as the order argument.
            DataStructure.Sort.quickSort<SignInUserSummary>(summaries, DataStructure.Compare.greater, countCompare);

            return summaries.ToList<object>();
        }
    }

    public class SignInAccountSummaryCtrl : IdServerBaseCtrl<SignInAccountSummary>
    {
        public static DataStructure.Compare countCompare(object _object1, object _object2)
        {
            SignInAccountSummary item1 = (SignInAccountSummary)_object1;
            SignInAccountSummary item2 = (SignInAccountSummary)_object2;

            if (item1.count <= item2.count)
            {
                if (item1.count >= item2.count)
                {
                    return DataStructure.Compare.equal;
                }

                return DataStructure.Compare.less;
            }

            return DataStructure.Compare.greater;
        }

        public List<object> qry(Filter _filter)
        {
            SignInUserSummaryCtrl userSummaryCtrl = new SignInUserSummaryCtrl();
            // Reuses the per-user report with the same filter, so the account totals cover exactly
            // the same log entries.
            List<object> userSummaries = userSummaryCtrl.qry(_filter);
            List<SignInAccountSummary> summaries = new List<SignInAccountSummary>();
            foreach (SignInUserSummary userSummary in userSummaries)
            {
                // Example: user rows (account 1, 4), (account 1, 2), (account 2, 3) fold into
                // account 1 with 6 and account 2 with 3; the name comes from the first user row
                // for the account.
                SignInAccountSummary summary = summaries.FirstOrDefault(x => x.accountId == userSummary.accountId);

                if (summary == null)
                {
                    summary = new SignInAccountSummary()
                    {
                        accountId = userSummary.accountId,
                        accountName = userSummary.accountName,
                        count = userSummary.count
                    };
                    summaries.Add(summary);
                }
                else
                {
                    summary.count += userSummary.count;
                }
            }
            DataStructure.Sort.quickSort<SignInAccountSummary>(summaries, DataStructure.Compare.greater, countCompare);

            return summaries.ToList<object>();
        }
    }

    public class SignInLogCtrl : IdServerBaseCtrl<SignInLog>
    {
        public SignInLogCtrl() : base()
        {
            sessionInfo = default(SessionInfo);
            model = new SignInLogMgr();
        }

        public List<object> qry2(Filter _filter)
        {
            // The filter is set before the inherited qry runs, and the typed results are returned
            // as plain objects.
            setFilter(_filter);
            return qry().ToList<object>();
        }
    }
}
