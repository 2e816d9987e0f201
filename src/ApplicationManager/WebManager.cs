using ApplicationManager.JWTMiddleWare;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace ApplicationManager
{
    // The session a request carries in its headers accountId, userId and languageId.
    public class WebHeaders
    {
        public const int DEFAULT_LANGUAGE_ID = 1; // the language of the seeded ErrorMsg rows and strings

        public int accountId;
        public int userId;
        public int languageId;

        public WebHeaders()
        {
            var headers = HttpContext.Current.Request.Headers;
            int.TryParse(headers["accountId"], out accountId);
            int.TryParse(headers["userId"], out userId);
            if (!int.TryParse(headers["languageId"], out languageId))
            {
                languageId = DEFAULT_LANGUAGE_ID;
            }
        }

        public SessionInfo sessionInfo()
        {
            return new SessionInfo { accountId = accountId, userId = userId, languageId = languageId };
        }
    }

    public static class HttpManager
    {
        // the request's HTTP Basic credentials must be the pair of Web.config's appSettings
        public static WebHeaders basicAuth()
        {
            var settings = ConfigurationManager.AppSettings;
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(settings["basic_username"] + ":" + settings["basic_password"]));
            if (HttpContext.Current.Request.Headers["Authorization"] != expected)
            {
                throw new UnauthorizedAccessException("missing or wrong Basic credentials");
            }
            return new WebHeaders();
        }

        // a method that takes a password reads it from a POST body only, never from the URL
        public static void requirePost()
        {
            if (HttpContext.Current.Request.HttpMethod != "POST")
            {
                throw new InvalidOperationException("The password must be sent in a POST body, not in the URL");
            }
        }

        public static void returnObject(object _object)
        {
            write(200, _object);
        }

        public static void returnGet(object _object)
        {
            write(200, _object);
        }

        public static void returnList(List<object> _list, int _count)
        {
            write(200, new { list = _list, count = _count });
        }

        public static void returnError(Exception _ex, WebHeaders _headers)
        {
            write(500, new { error = _ex.Message });
        }

        // writes the answer as JSON and ends it; what a method writes after that is dropped
        private static void write(int _status, object _object)
        {
            HttpResponse response = HttpContext.Current.Response;
            if (response.SuppressContent)
            {
                return;
            }
            response.StatusCode = _status;
            response.ContentType = "application/json";
            response.Write(JsonConvert.SerializeObject(_object));
            response.Flush();
            response.SuppressContent = true;
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    public static class WebManager
    {
        public static C createController<C>(WebHeaders _headers) where C : ApplicationController, new()
        {
            C ctrl = new C();
            ctrl.start(_headers.sessionInfo());
            return ctrl;
        }

        public static T deserialize<T>()
        {
            Stream body = HttpContext.Current.Request.InputStream;
            body.Position = 0; // ASP.NET AJAX's handler has read a JSON body already
            return JsonConvert.DeserializeObject<T>(new StreamReader(body).ReadToEnd());
        }

        // the access token of "Authorization: Bearer ..." gives the session; else the answer is an error
        public static bool extractSessionInfo(WebHeaders _headers)
        {
            try
            {
                string authorization = HttpContext.Current.Request.Headers["Authorization"] ?? "";
                if (!authorization.StartsWith("Bearer "))
                {
                    throw new UnauthorizedAccessException("missing Bearer access token");
                }
                var claims = JWTCtrl.validate(authorization.Substring("Bearer ".Length)).Claims;
                int.TryParse(claims.FirstOrDefault(x => x.Type == "acc")?.Value, out _headers.accountId);
                int.TryParse(claims.FirstOrDefault(x => x.Type == "usr")?.Value, out _headers.userId);
                return true;
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, _headers);
                return false;
            }
        }

        public static void set<C>() where C : ApplicationController, new()
        {
            run<C>(ctrl => HttpManager.returnObject(ctrl.setBody()));
        }

        public static void get<C>(object _key) where C : ApplicationController, new()
        {
            run<C>(ctrl => HttpManager.returnGet(ctrl.getKey(_key)));
        }

        public static void delete<C>() where C : ApplicationController, new()
        {
            run<C>(ctrl => HttpManager.returnGet(ctrl.deleteBody()));
        }

        private static void run<C>(Action<C> _step) where C : ApplicationController, new()
        {
            WebHeaders headers = null;
            try
            {
                headers = HttpManager.basicAuth();
                _step(createController<C>(headers));
            }
            catch (Exception ex)
            {
                HttpManager.returnError(ex, headers);
            }
        }
    }
}
