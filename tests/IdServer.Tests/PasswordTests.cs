using System;
using Xunit;

namespace IdServer.Tests
{
    [Collection("service")]
    public class PasswordTests
    {
        private readonly Service service;

        public PasswordTests(Service service)
        {
            this.service = service;
            service.Sql("INSERT OR IGNORE INTO Accounts (accountName, accountId, status, downtimeResource) VALUES ('pw-account', 451, 1, 0);");
        }

        private int SignIn(string username, string password)
        {
            return service.Call("signIn3", new { _accountId = 451, _userId = 1, _email = username, _password = password }).Status;
        }

        [Fact]
        public void ChangePwStoresTheNewPasswordAndClearsTheReset()
        {
            service.Sql("INSERT INTO Identifier (userName, password, forcePasswordReset, passwordExpiryDays, passwordExpiresAt) VALUES ('change@x', 'old', 1, 10, '2020-01-01 00:00:00');");

            Assert.Equal("1", (string)service.Ok("changePW", new { username = "change@x", oldPW = "old", newPW = "new" }));

            Assert.Equal(200, SignIn("change@x", "new"));
            Assert.Equal(500, SignIn("change@x", "old"));
            var identifier = service.Ok("getID?_email=change@x");
            Assert.False((bool)identifier["forcePasswordReset"]);
            Assert.Equal(DateTime.Now.AddDays(10), (DateTime)identifier["passwordExpiresAt"], TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void ChangePwRefusesAWrongOldPasswordAndAnUnknownUser()
        {
            service.Sql("INSERT INTO Identifier (userName, password) VALUES ('change-refused@x', 'old');");

            Assert.Equal("Invalid username or password", service.Error("changePW", new { username = "change-refused@x", oldPW = "wrong", newPW = "new" }));
            Assert.Equal("The username does not exist", service.Error("changePW", new { username = "nobody@x", oldPW = "old", newPW = "new" }));
            Assert.Equal(200, SignIn("change-refused@x", "old"));
        }

        [Fact]
        public void GenerateCodeThenResetPwWithThatCodeSetsThePassword()
        {
            service.Sql("INSERT INTO Identifier (userName, password) VALUES ('reset@x', 'old');");

            string code = (string)service.Ok("generateCode", new { username = "reset@x" });

            Assert.Matches("^[0-9]{6}$", code);
            Assert.Equal(code, service.Sql("SELECT code FROM ResetCode WHERE userName = 'reset@x';"));
            Assert.Equal("Invalid reset code", service.Error("resetPW", new { username = "reset@x", code = int.Parse(code) % 999 + 1, password = "new" }));
            Assert.Equal("1", (string)service.Ok("resetPW", new { username = "reset@x", code = int.Parse(code), password = "new" }));
            Assert.Equal(200, SignIn("reset@x", "new"));
            Assert.Equal("Invalid reset code", service.Error("resetPW", new { username = "reset@x", code = int.Parse(code), password = "again" }));
            Assert.Equal("The username does not exist", service.Error("generateCode", new { username = "nobody@x" }));
        }

        [Fact]
        public void ResetPwRefusesAnExpiredCode()
        {
            service.Sql("INSERT INTO Identifier (userName, password) VALUES ('reset-late@x', 'old');");
            string code = (string)service.Ok("generateCode", new { username = "reset-late@x" });
            service.Sql("UPDATE ResetCode SET validTo = '2020-01-01 00:00:00' WHERE userName = 'reset-late@x';");

            Assert.Equal("The reset code has expired", service.Error("resetPW", new { username = "reset-late@x", code = int.Parse(code), password = "new" }));
            Assert.Equal(200, SignIn("reset-late@x", "old"));
        }

        [Fact]
        public void MailCodeMailsTheStoredCodeToTheUser()
        {
            service.Sql("INSERT INTO Identifier (userName, password) VALUES ('mail@x', 'pw');");
            int code = int.Parse((string)service.Ok("generateCode", new { username = "mail@x" }));
            int mailed = service.Mail().Length;

            Assert.Equal("Invalid reset code", service.Error("mailCode", new { username = "mail@x", code = code % 999 + 1 }, accountId: "451"));
            Assert.Equal("The username does not exist", service.Error("mailCode", new { username = "nobody@x", code }, accountId: "451"));
            Assert.Equal("Invalid session account id", service.Error("mailCode", new { username = "mail@x", code }, accountId: "459"));
            Assert.Equal(mailed, service.Mail().Length);

            Assert.Equal("1", (string)service.Ok("mailCode", new { username = "mail@x", code }, accountId: "451"));

            var mail = service.Mail();
            Assert.Equal(mailed + 1, mail.Length);
            Assert.Contains("X-Rcpt-To: mail@x", mail[mailed]);
            Assert.Contains("Subject: Your password reset code", mail[mailed]);
            Assert.Contains("Your password reset code is " + code + ".", mail[mailed]);

            // a language without mail texts gets those of the default language
            Assert.Equal(200, service.Call("mailCode", new { username = "mail@x", code }, accountId: "451", languageId: "2").Status);
            Assert.Contains("Your password reset code is " + code + ".", service.Mail()[mailed + 1]);
        }
    }
}
