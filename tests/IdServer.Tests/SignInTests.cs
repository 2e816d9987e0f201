/*
 * Covers signIn2, signIn3 and signIn4, token renewal, logout, and the username and password checks
 * against the shared service. It decodes the payloads of the issued tokens and inspects the
 * database directly. The constructor seeds active account 401, inactive account 402, and a normal
 * and a black-listed identifier. They are inserted with INSERT OR IGNORE, so the per-test reruns
 * leave them as they are. One test switches maintenance mode on and always switches it back off
 * before it ends, because the other tests share the same running service.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using Xunit;

namespace IdServer.Tests
{
    [Collection("service")]
    public class SignInTests
    {
        private readonly Service service;

        public SignInTests(Service service)
        {
            this.service = service;
            service.Sql(@"INSERT OR IGNORE INTO Accounts (accountName, accountId, companyName, status, dbe, dbs, downtimeResource)
                VALUES ('sign-active', 401, 'Sign Co', 1, 4, 5, 1), ('sign-inactive', 402, 'Off Co', 0, 0, 0, 0);
                INSERT OR IGNORE INTO Identifier (userName, password, blackListed) VALUES ('sign@x', 'pw', 0), ('sign-black@x', 'pw', 1);");
        }

        // the claims of a token's payload
        private static JObject Claims(string token)
        {
            // The payload is the second dot-separated part, in base64url. Mapping - and _ back to
            // + and / and padding with = makes it plain base64; a length of 10 gives (10 + 3) / 4
            // * 4 = 12, so two = are added.
            string payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '='))));
        }

        [Fact]
        public void SignIn3IssuesTokensWithTheAccountsClaimsAndLogsTheSignIn()
        {
            // Other tests also store tokens, so only the change across this one sign-in is
            // compared.
            string tokens = service.Sql("SELECT count(*) FROM Token WHERE bl = 0;");
            var jwt = service.Ok("signIn3", new { _accountId = 401, _userId = 7, _email = "sign@x", _password = "pw" });

            var claims = Claims((string)jwt["accessToken"]);
            // dbe, dbs and downtimeResource come from 401's Accounts row (4, 5, 1 as true), and
            // usr comes from _userId.
            Assert.Equal(new[] { "401", "7", "4", "5", "true" },
                new[] { (string)claims["acc"], (string)claims["usr"], (string)claims["dbe"], (string)claims["dbs"], (string)claims["downtimeResource"] });
            Assert.True((long)Claims((string)jwt["refreshToken"])["exp"] > (long)claims["exp"]);
            Assert.Equal("Sign Co", (string)jwt["companyName"]);
            Assert.False((bool)jwt["forcePasswordReset"]);
            Assert.Equal(int.Parse(tokens) + 1, int.Parse(service.Sql("SELECT count(*) FROM Token WHERE bl = 0;")));
            // Contains is used because other sign-ins to 401 also leave rows; signIn3 logs app 1.
            Assert.Contains("sign@x|1", service.Sql("SELECT userName, app FROM SignInLog WHERE accountId = 401;"));
        }

        [Fact]
        public void SignIn3MarksAnExpiredPasswordForReset()
        {
            // The expiry lies in the past when the test runs.
            service.Sql("INSERT INTO Identifier (userName, password, passwordExpiresAt) VALUES ('sign-expired@x', 'pw', '2020-01-01 00:00:00');");

            Assert.True((bool)service.Ok("signIn3", new { _accountId = 401, _userId = 8, _email = "sign-expired@x", _password = "pw" })["forcePasswordReset"]);
            // The reset flag is stored on the Identifier row as well as answered.
            Assert.Equal("1", service.Sql("SELECT forcePasswordReset FROM Identifier WHERE userName = 'sign-expired@x';"));
        }

        [Fact]
        public void SignIn3AnswersTheMessageOfEachFailedCheck()
        {
            // Each call changes one part of a valid request. An unknown user and a wrong password
            // both give the same message.
            Assert.Equal("Invalid session account id", service.Error("signIn3", new { _accountId = 499, _userId = 7, _email = "sign@x", _password = "pw" }));
            Assert.Equal("The account is inactive", service.Error("signIn3", new { _accountId = 402, _userId = 7, _email = "sign@x", _password = "pw" }));
            Assert.Equal("Invalid username or password", service.Error("signIn3", new { _accountId = 401, _userId = 7, _email = "sign@x", _password = "wrong" }));
            Assert.Equal("Invalid username or password", service.Error("signIn3", new { _accountId = 401, _userId = 7, _email = "nobody@x", _password = "pw" }));
            Assert.Equal("The username is black listed", service.Error("signIn3", new { _accountId = 401, _userId = 7, _email = "sign-black@x", _password = "pw" }));
        }

        [Fact]
        public void SignIn3AnswersTheMaintenanceMessageInMaintenanceMode()
        {
            var signIn = new { _accountId = 401, _userId = 7, _email = "sign@x", _password = "pw" };
            try
            {
                // The callback waits until signIn3 starts failing. The finally block turns
                // maintenance off again and waits for success, so the shared service is usable by
                // later tests.
                service.Setting("Maintenance_Mode", "on", () => service.Call("signIn3", signIn).Status == 500);
                Assert.Equal("The service is in maintenance mode, try again later", service.Error("signIn3", signIn));
            }
            finally
            {
                service.Setting("Maintenance_Mode", "off", () => service.Call("signIn3", signIn).Status == 200);
            }
        }

        [Fact]
        public void SignIn2IssuesTokensWithAccAndUsr()
        {
            var jwt = service.Ok("signIn2", new { _accountId = 401, _userId = 9, _email = "sign@x", _password = "pw" });

            var claims = Claims((string)jwt["accessToken"]);
            Assert.Equal("401", (string)claims["acc"]);
            Assert.Equal("9", (string)claims["usr"]);
            Assert.Equal("Sign Co", (string)jwt["companyName"]);
        }

        [Fact]
        public void SignIn4CarriesTheAskedClaimsAndLogsASignInWithAnAccountId()
        {
            // _claims is a comma-separated list of name and value pairs. Account 403 has no
            // Accounts row, yet the sign-in is logged under it with app 2.
            var jwt = service.Ok("signIn4", new { _email = "sign@x", _password = "pw", _claims = "accountId,403,role,admin" });

            var claims = Claims((string)jwt["accessToken"]);
            Assert.Equal("403", (string)claims["accountId"]);
            Assert.Equal("admin", (string)claims["role"]);
            Assert.Equal("sign@x|2", service.Sql("SELECT userName, app FROM SignInLog WHERE accountId = 403;"));
            Assert.Equal("Invalid username or password", service.Error("signIn4", new { _email = "sign@x", _password = "wrong", _claims = "role,admin" }));
            // Credentials sent as query parameters in a GET are refused.
            Assert.Equal("The password must be sent in a POST body, not in the URL", service.Error("signIn4?_email=sign@x&_password=pw&_claims=role,admin"));
        }

        [Fact]
        public void NewAtRenewsTheTokensAndBlacklistsTheOldRefreshToken()
        {
            var jwt = service.Ok("signIn3", new { _accountId = 401, _userId = 7, _email = "sign@x", _password = "pw" });
            var old = new { refreshToken = (string)jwt["refreshToken"] };

            var renewed = service.Ok("newAT", old);

            Assert.NotEqual(old.refreshToken, (string)renewed["refreshToken"]);
            Assert.Equal("401", (string)Claims((string)renewed["accessToken"])["acc"]);
            // Once a refresh token has been renewed, the same token is refused.
            Assert.Equal("The token is black listed", service.Error("newAT", old));
            Assert.Equal("Unknown token", service.Error("newAT", new { refreshToken = "never-issued" }));
        }

        [Fact]
        public void LogoutBlacklistsTheRefreshToken()
        {
            var jwt = service.Ok("signIn3", new { _accountId = 401, _userId = 7, _email = "sign@x", _password = "pw" });
            var token = new { refreshToken = (string)jwt["refreshToken"] };

            // logout needs a valid Bearer access token; a malformed one gives 500.
            Assert.Equal(500, service.Call("logout", token, authorization: "Bearer not-a-token").Status);
            service.Ok("logout", token, authorization: "Bearer " + jwt["accessToken"]);

            Assert.Equal("The token is black listed", service.Error("newAT", token));
        }

        [Fact]
        public void CheckAnswersAnErrorWhereTheUsernameIsInUse()
        {
            string bearer = "Bearer " + service.Ok("signIn3", new { _accountId = 401, _userId = 7, _email = "sign@x", _password = "pw" })["accessToken"];

            Assert.Equal("The username is in use", service.Error("check?_email=sign@x", authorization: bearer));
            Assert.Equal(JTokenType.Null, service.Ok("check?_email=free@x", authorization: bearer).Type);
            // The Basic header alone is not accepted by check.
            Assert.Equal(500, service.Call("check?_email=free@x", authorization: Service.Basic).Status);
        }

        [Fact]
        public void FullCheckAnswersAnErrorOnAWrongPassword()
        {
            string bearer = "Bearer " + service.Ok("signIn3", new { _accountId = 401, _userId = 7, _email = "sign@x", _password = "pw" })["accessToken"];

            Assert.Equal(JTokenType.Null, service.Ok("fullCheck", new { _email = "sign@x", _password = "pw" }, authorization: bearer).Type);
            Assert.Equal("Invalid username or password", service.Error("fullCheck", new { _email = "sign@x", _password = "wrong" }, authorization: bearer));
            // An empty authorization is sent as given and refused.
            Assert.Equal(500, service.Call("fullCheck", new { _email = "sign@x", _password = "pw" }, authorization: "").Status);
        }
    }
}
