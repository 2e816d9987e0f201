using System.Linq;
using Xunit;

namespace IdServer.Tests
{
    [Collection("service")]
    public class AccountTests
    {
        private readonly Service service;

        public AccountTests(Service service)
        {
            this.service = service;
        }

        [Fact]
        public void QryAcListsTheAccountsAndWantsBasicCredentials()
        {
            service.Sql("INSERT INTO Accounts (accountName, accountId, companyName) VALUES ('qry-a', 201, 'A'), ('qry-b', 202, 'B');");

            var answer = service.Ok("qryAC");
            var names = answer["list"].Select(x => (string)x["accountName"]).ToList();
            Assert.Contains("qry-a", names);
            Assert.Contains("qry-b", names);
            Assert.Equal(names.Count, (int)answer["count"]);

            Assert.Equal(500, service.Call("qryAC", authorization: "").Status);
            Assert.Contains("Basic", service.Error("qryAC", authorization: "Basic aWRzZXJ2ZXI6d3Jvbmc="));
        }
    }
}
