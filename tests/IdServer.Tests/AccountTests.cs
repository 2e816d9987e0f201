using Newtonsoft.Json.Linq;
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

        [Fact]
        public void SetAcStoresOrUpdatesTheAccountAndGetAcAnswersIt()
        {
            var account = new JObject
            {
                ["accountId"] = 211, ["accountName"] = "set-a", ["companyName"] = "Set A", ["trial"] = true, ["status"] = 1,
                ["timeAttendance"] = true, ["languageId"] = 1, ["downtimeResource"] = true, ["api"] = "api-a", ["dbe"] = 2,
                ["dbs"] = 3, ["host"] = "host-a", ["schema"] = "schema-a", ["deployAccountId"] = 9
            };
            Assert.True(JToken.DeepEquals(account, service.Ok("setAC", account)));
            Assert.True(JToken.DeepEquals(account, service.Ok("getAC?_accountName=set-a")));

            account["companyName"] = "Set A renamed";
            service.Ok("setAC", account);
            Assert.Equal("Set A renamed", (string)service.Ok("getAC?_accountName=set-a")["companyName"]);
            Assert.Equal("1", service.Sql("SELECT count(*) FROM Accounts WHERE accountName = 'set-a';"));

            Assert.Equal(JTokenType.Null, service.Ok("getAC?_accountName=no-such-account").Type);
            Assert.Equal(500, service.Call("setAC", account, authorization: "").Status);
        }

        [Fact]
        public void DelAcRemovesOnlyThatAccount()
        {
            service.Ok("setAC", new { accountId = 221, accountName = "del-a", downtimeResource = false });
            service.Ok("setAC", new { accountId = 222, accountName = "del-b", downtimeResource = false });

            service.Ok("delAC", new { accountName = "del-a" });

            var names = service.Ok("qryAC")["list"].Select(x => (string)x["accountName"]).ToList();
            Assert.DoesNotContain("del-a", names);
            Assert.Contains("del-b", names);
        }

        [Fact]
        public void QryDbListsTheDatabases()
        {
            service.Sql("INSERT INTO Databases (dbName, accountName, dbs, host) VALUES ('db-a', 'qry-a', 1, 'h1'), ('db-b', 'qry-b', 2, 'h2');");

            var answer = service.Ok("qryDB");
            var databases = answer["list"].ToDictionary(x => (string)x["dbName"]);
            Assert.Equal("h2", (string)databases["db-b"]["host"]);
            Assert.Equal(2, (int)databases["db-b"]["dbs"]);
            Assert.Contains("db-a", databases.Keys);
            Assert.Equal(databases.Count, (int)answer["count"]);
        }

        [Fact]
        public void SetRegStoresEachRegistrationUnderANewRecordId()
        {
            Assert.Equal("1", (string)service.Ok("setREG", new { firstName = "Reg", email = "reg-1@x" }));
            Assert.Equal("1", (string)service.Ok("setREG", new { firstName = "Reg", email = "reg-2@x" }));

            var registrations = service.Ok("qryREG")["list"].Where(x => ((string)x["email"]).StartsWith("reg-")).ToList();
            Assert.Equal(new[] { "reg-1@x", "reg-2@x" }, registrations.Select(x => (string)x["email"]).OrderBy(x => x));
            Assert.NotEqual((int)registrations[0]["recordId"], (int)registrations[1]["recordId"]);
        }
    }
}
