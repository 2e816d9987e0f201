/*
 * Exposes JSON web methods for databases, secret keys, identity verification, registrations,
 * sign-in logs, identifiers, passwords, tokens and accounts. Most methods follow one path:
 * HttpManager.basicAuth yields the headers, WebManager.createController builds a controller with
 * them, input comes from query arguments or WebManager.deserialize, and the result is written by
 * returnObject, returnList or returnGet. Any exception goes to returnError together with whatever
 * headers were obtained. check, fullCheck and logout call extractSessionInfo instead of basicAuth.
 * delID, getID, setID and changePW hand the whole request to generic WebManager helpers.
 */
using ApplicationManager;
using SyreNia.Authorization.Utilities;
using IdServer.Ctrl;
using StoreManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using JWTMiddleWare = ApplicationManager.JWTMiddleWare;

namespace IdServer
{
    /// <summary>
    /// Every web method returns void, because the response is written inside the method. The
    /// ScriptMethod attribute on each one selects JSON and decides whether GET is allowed.
    /// </summary>
    [WebService(Namespace = "http://IdServer/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class MA
    {

        #region Databases
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void batchKey()
        {
            // Declared outside the try so the catch can pass it to returnError. It is still null
            // there if basicAuth itself throws.
            WebHeaders headers = null;
            try
            {
                // Authentication runs before the controller exists, so a failure here skips the
                // controller and goes straight to returnError.
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<BatchSecretKeyCtrl>(headers);
                // set2 takes no request input here. Its string result is sent unchanged.
                string result = ctrl.set2();
                HttpManager.returnObject(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void qryDB()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                // The controller is built with new, not createController, so the request headers
                // are not passed to it.
                var ctrl = new AccountCtrl.DatabaseCtrl();
                List<Database> result = ctrl.dbList();
                // returnList receives the rows as objects plus their count.
                HttpManager.returnList(result.ToList<object>(), result.Count());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

        #region password
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void secretKey(string _username)
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = new SecretKeyCtrl();
                var result = ctrl.get(_username);
                // The key is written as raw text straight to the response, not through
                // HttpManager. If get returns null, the null-conditional passes null instead of
                // throwing.
                HttpContext.Current.Response.Write(result?.secretKey);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

        #region identity verification
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void delIV()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<IdentityVerificationCtrl>(headers);
                // The IdentityVerification to remove is built from the request by deserialize, not
                // from query arguments.
                var iv = WebManager.deserialize<IdentityVerification>();
                // The delete result is turned into a string with ToString before it is returned.
                HttpManager.returnObject(ctrl.delete(iv).ToString());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void setIV()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<IdentityVerificationCtrl>(headers);
                var iv = WebManager.deserialize<IdentityVerification>();
                // The controller's set2 result is sent back as-is.
                var result = ctrl.set2(iv);
                HttpManager.returnObject(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

        #region registration
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void qryREG()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<RegistrationCtrl>(headers);
                // qry2 takes no filter. Its items are converted to objects so that returnList can
                // send them with their count.
                List<object> result = ctrl.qry2().ToList<object>();
                HttpManager.returnList(result, result.Count());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

        #region sign in log
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void logSummaryByAccount(
            string _fromDate,
            string _toDate
        )
        {
            // The filter is built before authentication. Both bounds on signInDT are inclusive,
            // and the date strings are passed through without being parsed.
            Filter filter = new Filter();
            filter.add("signInDT", ">=", _fromDate);
            filter.add("signInDT", "<=", _toDate);

            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<SignInAccountSummaryCtrl>(headers);
                // The summary controller's qry returns the rows as objects already, so they go to
                // returnList with no conversion.
                List<object> result = ctrl.qry(filter);
                HttpManager.returnList(result, result.Count());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void logSummaryByUser(
            string _fromDate,
            string _toDate,
            int _accountId
        )
        {
            Filter filter = new Filter();
            filter.add("signInDT", ">=", _fromDate);
            filter.add("signInDT", "<=", _toDate);
            // Adds an equality test on accountId to the date range, which narrows the summary to
            // the users of one account.
            filter.add("accountId", "=", _accountId);

            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<SignInUserSummaryCtrl>(headers);
                List<object> result = ctrl.qry(filter);
                HttpManager.returnList(result, result.Count());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void logDetailsUser(
            string _fromDate,
            string _toDate,
            int _accountId,
            string _username
        )
        {
            // Account and username are matched exactly, and the sign-in time must fall inside the
            // inclusive date range.
            Filter filter = new Filter();
            filter.add("accountId", "=", _accountId);
            filter.add("username", "=", _username);
            filter.add("signInDT", ">=", _fromDate);
            filter.add("signInDT", "<=", _toDate);

            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<SignInLogCtrl>(headers);
                // qry2 is used here, not qry as in the summary methods.
                List<object> result = ctrl.qry2(filter);
                HttpManager.returnList(result, result.Count());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

        #region identifier
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void signIn4(
            string _email,
            string _password,
            string _claims
        )
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                // POST is enforced at run time as well as through UseHttpGet = false. Because this
                // check comes after basicAuth, an authentication failure is reported before a
                // method check.
                HttpManager.requirePost();
                var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                // _claims is passed through unchanged. The JWT the controller returns is written
                // with returnGet.
                JWTMiddleWare.JWT result = ctrl.signIn4(
                    _email,
                    _password,
                    _claims
                );
                HttpManager.returnGet(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void signIn3(
            int _accountId,
            int _userId,
            string _email,
            string _password
        )
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                HttpManager.requirePost();
                var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                // The arguments go in this method's own order: account, user, email, password.
                JWTMiddleWare.JWT result = ctrl.signIn3(
                    _accountId,
                    _userId,
                    _email,
                    _password
                );
                HttpManager.returnGet(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void signIn2(
            int _accountId,
            string _email,
            string _password,
            int _userId
        )
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                HttpManager.requirePost();
                var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                // signIn2 takes userId last, unlike signIn3. The call keeps that order, so
                // swapping the two int arguments would pass an account id as a user id.
                JWTMiddleWare.JWT result = ctrl.signIn2(
                    _accountId,
                    _email,
                    _password,
                    _userId
                );
                HttpManager.returnGet(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void check(
            string _email
        )
        {
            WebHeaders headers = null;
            try
            {
                // A fresh WebHeaders goes to extractSessionInfo in place of basicAuth.
                headers = new WebHeaders();
                // If extractSessionInfo returns false, this method writes no response of its own.
                if (WebManager.extractSessionInfo(headers))
                {
                    var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                    // check returns nothing that is used here. Success is answered with
                    // returnGet(null), and a failure can reach the client only as an exception.
                    ctrl.check(_email);
                    HttpManager.returnGet(null);
                }
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void fullCheck(
            string _email,
            string _password
        )
        {
            WebHeaders headers = null;
            try
            {
                headers = new WebHeaders();
                // The POST requirement is checked before the session is extracted, so a GET
                // request fails without reaching extractSessionInfo.
                HttpManager.requirePost();
                if (WebManager.extractSessionInfo(headers))
                {
                    var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                    // As in check, success is returned as null and only an exception reports a
                    // mismatch.
                    ctrl.fullCheck(_email, _password);
                    HttpManager.returnGet(null);
                }
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void delID()
        {
            // There is no local authentication or try/catch. The whole request is handled inside
            // WebManager.delete for IdentifierCtrl.
            WebManager.delete<IdentifierCtrl>();
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void setREG()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<RegistrationCtrl>(headers);
                var registration = WebManager.deserialize<Registration>();
                // set2's return value is discarded. The client gets the fixed string "1" whenever
                // no exception occurred.
                ctrl.set2(registration);
                HttpManager.returnObject("1");
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void delID2()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                var identifier = WebManager.deserialize<Identifier>();
                // The delete result is not used. As in setREG, the response is the fixed string
                // "1" on success.
                ctrl.delete(identifier);
                HttpManager.returnObject("1");
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void getID(
            string _email
            )
        {
            // The request is handed entirely to WebManager.get, with _email as the lookup value.
            WebManager.get<IdentifierCtrl>(_email);
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void qryID()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                // qry2 is called with no filter, and all identifiers it returns are sent with
                // their count.
                List<Identifier> result = ctrl.qry2();
                HttpManager.returnList(result.ToList<object>(), result.Count());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void setID2()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                Identifier identifier = WebManager.deserialize<Identifier>();
                // The string result of set2 becomes the response object.
                string result = ctrl.set2(identifier);
                HttpManager.returnObject(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void getID2(
            string _identifier
            )
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<IdentifierCtrl>(headers);
                // The lookup uses the _identifier string, and the Identifier found is written with
                // returnGet.
                Identifier result = ctrl.get(_identifier);
                HttpManager.returnGet(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void setID()
        {
            // Saving is done entirely by WebManager.set for IdentifierCtrl, with no local
            // authentication or error handling.
            WebManager.set<IdentifierCtrl>();
        }
        #endregion

        #region password control
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void changePW()
        {
            // Changing a password goes through the same generic WebManager.set path as setID,
            // using ChangePWCtrl.
            WebManager.set<ChangePWCtrl>();
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void resetPW()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                ResetPWCtrl ctrl = WebManager.createController<ResetPWCtrl>(headers);
                ResetPW resetPW = WebManager.deserialize<ResetPW>();
                // The value returned by reset becomes the response object.
                HttpManager.returnObject(ctrl.reset(resetPW));
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void generateCode()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                GenerateCodeCtrl ctrl = WebManager.createController<GenerateCodeCtrl>(headers);
                PasswordControl passwordControl = WebManager.deserialize<PasswordControl>();
                // Only the code field of the generated record is sent, as a string. The rest of
                // generate's result stays on the server.
                HttpManager.returnObject(ctrl.generate(passwordControl).code.ToString());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void mailCode()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                MailCodeCtrl ctrl = WebManager.createController<MailCodeCtrl>(headers);
                MailCode mailCode = WebManager.deserialize<MailCode>();
                // The value returned by the controller's mailCode is sent as the response.
                HttpManager.returnObject(ctrl.mailCode(mailCode));
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

        #region tokens
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void logout()
        {
            WebHeaders headers = null;
            try
            {
                // logout depends on an extracted session, not basic authentication, to build its
                // controller.
                headers = new WebHeaders();
                if (WebManager.extractSessionInfo(headers))
                {
                    var ctrl = WebManager.createController<TokenCtrl>(headers);
                    // The whole JWT is deserialized, but only its refreshToken reaches logout.
                    var refreshToken = WebManager.deserialize<JWTMiddleWare.JWT>().refreshToken;
                    ctrl.logout(refreshToken);
                    HttpManager.returnGet(null);
                }
                // This line sits after the if block, so it is reached whether or not
                // extractSessionInfo succeeded.
                HttpManager.returnGet(1);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void newAT()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<TokenCtrl>(headers);
                var jwt = WebManager.deserialize<JWTMiddleWare.JWT>();
                // The client receives the same deserialized JWT instance that was passed to renew.
                // Nothing else carries renew's outcome to the client.
                ctrl.renew(jwt);
                HttpManager.returnGet(jwt);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

        #region account
        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void getAC(
            string _accountName
            )
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<AccountCtrl>(headers);
                // The account is looked up by the _accountName query argument and written with
                // returnGet.
                var result = ctrl.get(_accountName);
                HttpManager.returnGet(result);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void qryAC()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                // This controller is built without the request headers, unlike getAC, and adminQry
                // runs on it.
                var ctrl = new AccountCtrl();
                List<Account> result = ctrl.adminQry();
                HttpManager.returnList(result.ToList<object>(), result.Count());
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void delAC()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<AccountCtrl>(headers);
                var account = WebManager.deserialize<Account>();
                ctrl.delete(account);
                // The account deserialized from the request is echoed back after delete. The
                // delete result is not used.
                HttpManager.returnGet(account);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }

        [WebMethod, System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = false)]
        public void setAC()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                var ctrl = WebManager.createController<AccountCtrl>(headers);
                Account account = WebManager.deserialize<Account>();
                ctrl.set2(account);
                // The same deserialized account is echoed back after set2, and set2's return value
                // is not used.
                HttpManager.returnGet(account);
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
        #endregion

    }
}
