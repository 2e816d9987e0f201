/*
 * Checks the sign-in reports against a fixed set of SignInLog rows written straight into the
 * service's database. xUnit builds a new instance for each test, so the constructor seeds the rows
 * again before every test. It deletes the earlier rows of the same accounts first, so the counts
 * do not grow from test to test. The last test makes its log rows through real signIn3 calls
 * instead, and reads them back over a window around today.
 */
using System;
using System.Linq;
using Xunit;

namespace IdServer.Tests
{
    [Collection("service")]
    public class ReportTests
    {
        /// <summary>
        /// The April rows of 601 and the February rows of 602 and 603 lie just outside this window.
        /// The expected counts below hold only if neither bound lets them in.
        /// </summary>
        private const string March = "_fromDate=2020-03-01&_toDate=2020-03-31";
        private readonly Service service;

        // March 2020: account 601 with users counting 1, 3 and 2 sign-ins, 602 with two users, 603 with one;
        // sign-ins just outside that month that no report of it may count; May 2020: a sign-in of an account that is gone
        public ReportTests(Service service)
        {
            this.service = service;
            // The Accounts rows use INSERT OR IGNORE, so a second run keeps one row per account.
            // Account 609 gets log rows but no Accounts row.
            service.Sql(@"INSERT OR IGNORE INTO Accounts (accountName, accountId, downtimeResource) VALUES ('rep-a', 601, 0), ('rep-b', 602, 0), ('rep-c', 603, 0), ('rep-d', 604, 0);
                DELETE FROM SignInLog WHERE accountId BETWEEN 601 AND 603 OR accountId = 609;
                INSERT INTO SignInLog (accountId, userName, signInDT, app) VALUES
                  (601, 'u1', '2020-03-02 10:00:00', 1), (601, 'u2', '2020-03-03 10:00:00', 1), (601, 'u2', '2020-03-04 10:00:00', 1),
                  (601, 'u2', '2020-03-05 10:00:00', 1), (601, 'u3', '2020-03-06 10:00:00', 1), (601, 'u3', '2020-03-07 10:00:00', 2),
                  (602, 'u4', '2020-03-08 10:00:00', 1), (602, 'u5', '2020-03-09 10:00:00', 1), (603, 'u6', '2020-03-10 10:00:00', 1),
                  (601, 'u1', '2020-04-01 10:00:00', 1), (601, 'u1', '2020-04-02 10:00:00', 1), (601, 'u1', '2020-04-03 10:00:00', 1),
                  (602, 'u7', '2020-02-28 10:00:00', 1), (603, 'u8', '2020-02-29 10:00:00', 1), (603, 'u9', '2020-02-29 11:00:00', 1),
                  (609, 'u9', '2020-05-02 10:00:00', 1);");
        }

        [Fact]
        public void LogSummaryByUserCountsEachUsersSignInsGreatestFirst()
        {
            // In March, 601 has u1 once, u2 three times and u3 twice, with one of u3's rows on app
            // 2. The three April rows would raise u1 to 4 if the window let them in.
            var answer = service.Ok("logSummaryByUser?" + March + "&_accountId=601");

            Assert.Equal(new[] { "rep-a u2 3", "rep-a u3 2", "rep-a u1 1" },
                answer["list"].Select(x => x["accountName"] + " " + x["userName"] + " " + x["count"]));
            // The count is the number of list rows, one per user, not the six sign-ins they add up
            // to.
            Assert.Equal(3, (int)answer["count"]);
        }

        [Fact]
        public void LogSummaryByAccountCountsEachAccountsSignInsGreatestFirst()
        {
            var answer = service.Ok("logSummaryByAccount?" + March);

            Assert.Equal(new[] { "601 rep-a 6", "602 rep-b 2", "603 rep-c 1" },
                answer["list"].Select(x => x["accountId"] + " " + x["accountName"] + " " + x["count"]));
            Assert.Equal(3, (int)answer["count"]);
            // A window with no rows answers a count of 0 rather than an error.
            Assert.Equal(0, (int)service.Ok("logSummaryByAccount?_fromDate=2019-01-01&_toDate=2019-12-31")["count"]);
            // 609 has no Accounts row, yet it is still reported, with an empty name; hence the two
            // spaces in "609  1".
            Assert.Equal("609  1", service.Ok("logSummaryByAccount?_fromDate=2020-05-01&_toDate=2020-05-31")["list"].Select(x => x["accountId"] + " " + x["accountName"] + " " + x["count"]).Single());
        }

        [Fact]
        public void LogDetailsUserListsTheSignInsOfThatUserThroughSignIn3()
        {
            // The status update makes 604 active, which signIn3 requires before it accepts a
            // sign-in.
            service.Sql("INSERT OR IGNORE INTO Identifier (userName, password) VALUES ('rep-d@x', 'pw'); UPDATE Accounts SET status = 1 WHERE accountId = 604;");
            service.Ok("signIn3", new { _accountId = 604, _userId = 1, _email = "rep-d@x", _password = "pw" });
            service.Ok("signIn3", new { _accountId = 604, _userId = 1, _email = "rep-d@x", _password = "pw" });
            // The window runs from today to tomorrow as bare dates, so it covers the two sign-ins
            // just made.
            string today = "_fromDate=" + DateTime.Now.ToString("yyyy-MM-dd") + "&_toDate=" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");

            var answer = service.Ok("logDetailsUser?" + today + "&_accountId=604&_username=rep-d@x");

            Assert.Equal(2, (int)answer["count"]);
            Assert.All(answer["list"], x => Assert.Equal("rep-d@x 604 1", x["userName"] + " " + x["accountId"] + " " + x["app"]));
            // u3's March rows are on apps 1 and 2, and both are counted, so the details are not
            // filtered by app.
            Assert.Equal(2, (int)service.Ok("logDetailsUser?" + March + "&_accountId=601&_username=u3")["count"]);
        }
    }
}
