using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace IdServer.Tests
{
    [Collection("service")]
    public class IdentifierTests
    {
        private readonly Service service;

        public IdentifierTests(Service service)
        {
            this.service = service;
        }

        [Fact]
        public void SetIdStoresANewIdentifierWithItsDatesAndASecretKey()
        {
            Assert.Equal("1", (string)service.Ok("setID", new { username = "set-id@x", password = "pw", passwordExpiryDays = 30 }));

            var identifier = service.Ok("getID?_email=set-id@x");
            Assert.Equal("pw", (string)identifier["password"]);
            DateTime lastSet = (DateTime)identifier["passwordLastSet"];
            Assert.True(Math.Abs((DateTime.Now - lastSet).TotalMinutes) < 5);
            Assert.Equal(lastSet.AddDays(30), (DateTime)identifier["passwordExpiresAt"], TimeSpan.FromSeconds(1));
            string key = (string)service.Ok("secretKey?_username=set-id@x");
            Assert.Matches("^[A-Z2-7]{32}$", key);

            service.Ok("setID", new { username = "set-id@x", password = "other" });
            Assert.Equal("pw", (string)service.Ok("getID?_email=set-id@x")["password"]);
            Assert.Equal(key, (string)service.Ok("secretKey?_username=set-id@x"));

            Assert.Equal(500, service.Call("setID", new { username = "set-id-2@x" }, authorization: "").Status);
        }

        [Fact]
        public void SetId2StoresTheIdentifierAsGiven()
        {
            Assert.Equal("1", (string)service.Ok("setID2", new { username = "set-id2@x", password = "pw", passwordExpiryDays = 30 }));

            var identifier = service.Ok("getID2?_identifier=set-id2@x");
            Assert.Equal("pw", (string)identifier["password"]);
            Assert.Equal(JTokenType.Null, identifier["passwordLastSet"].Type);
            Assert.Equal(JTokenType.Null, identifier["passwordExpiresAt"].Type);
        }

        [Fact]
        public void QryIdListsTheIdentifiers()
        {
            service.Ok("setID", new { username = "qry-id-1@x", password = "pw" });
            service.Ok("setID", new { username = "qry-id-2@x", password = "pw" });

            var names = service.Ok("qryID")["list"].Select(x => (string)x["username"]).ToList();
            Assert.Contains("qry-id-1@x", names);
            Assert.Contains("qry-id-2@x", names);
        }

        [Fact]
        public void DelIdDeletesTheIdentifier()
        {
            service.Ok("setID", new { username = "del-id@x", password = "pw" });

            Assert.Equal(1, (int)service.Ok("delID", new { username = "del-id@x" }));

            Assert.Equal(JTokenType.Null, service.Ok("getID?_email=del-id@x").Type);
        }

        [Fact]
        public void DelId2DeletesTheIdentifier()
        {
            service.Ok("setID", new { username = "del-id2@x", password = "pw" });

            Assert.Equal("1", (string)service.Ok("delID2", new { username = "del-id2@x" }));

            Assert.Equal(JTokenType.Null, service.Ok("getID2?_identifier=del-id2@x").Type);
        }

        [Fact]
        public void BatchKeyGivesAKeyOnlyToIdentifiersWithoutOne()
        {
            service.Ok("setID", new { username = "batch-keyed@x", password = "pw" });
            string key = (string)service.Ok("secretKey?_username=batch-keyed@x");
            service.Sql("INSERT INTO Identifier (userName, password) VALUES ('batch-raw@x', 'pw');");
            Assert.Equal("", (string)service.Ok("secretKey?_username=batch-raw@x"));

            service.Ok("batchKey", new { });

            Assert.Matches("^[A-Z2-7]{32}$", (string)service.Ok("secretKey?_username=batch-raw@x"));
            Assert.Equal(key, (string)service.Ok("secretKey?_username=batch-keyed@x"));
        }

        [Fact]
        public void SetIvStoresTheVerificationAndDelIvRemovesIt()
        {
            service.Ok("setIV", new { username = "iv@x", verificationDevice = "Email", verificationId = "iv-1" });
            Assert.Equal("iv@x|1|iv-1", service.Sql("SELECT * FROM IdentityVerification WHERE username = 'iv@x';"));

            Assert.Equal("1", (string)service.Ok("delIV", new { username = "iv@x", verificationDevice = 1 }));

            Assert.Equal("0", service.Sql("SELECT count(*) FROM IdentityVerification WHERE username = 'iv@x';"));
        }
    }
}
