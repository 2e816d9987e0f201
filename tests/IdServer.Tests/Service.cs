/*
 * Starts the service through start.sh in a temporary run directory and on a fixed port, then waits
 * until it answers. Tests use it to call methods over HTTP, run SQL on its SQLite file, read the
 * mail files it writes and edit its Web.config. Sql, Mail and Setting all read paths inside the
 * run directory that the script fills. Through ServiceCollection, xUnit shares one instance among
 * every class in the "service" collection. Dispose then kills the script and deletes the directory
 * and its log.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace IdServer.Tests
{
    // The service as start.sh starts it, on a port and a database of the tests' own.
    public sealed class Service : IDisposable
    {
        /// <summary>
        /// Every test class in the collection talks to this one port.
        /// </summary>
        public const string Port = "8090";
        /// <summary>
        /// Call sends this header when it is given no authorization.
        /// </summary>
        public static readonly string Basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("idserver:change-me"));
        /// <summary>
        /// The name is unique per instance, and Run + ".log" beside it holds the script's output.
        /// </summary>
        public readonly string Run = Path.Combine(Path.GetTempPath(), "idserver-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;
        private readonly HttpClient http = new HttpClient();

        public Service()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the build output directory, one segment at a time, until it reaches
            // the folder that holds start.sh.
            while (!File.Exists(Path.Combine(root, "start.sh")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // exec makes the inner bash take the place of the -c shell, so the started process is
            // the one Dispose kills. The shell expands $IDSERVER_RUN from the environment set
            // below.
            var start = new ProcessStartInfo("bash", "-c 'exec bash start.sh > \"$IDSERVER_RUN.log\" 2>&1'")
            {
                UseShellExecute = false,
                WorkingDirectory = root
            };
            start.EnvironmentVariables["IDSERVER_RUN"] = Run;
            start.EnvironmentVariables["IDSERVER_PORT"] = Port;
            process = Process.Start(start);

            // Polls qryAC once a second; Call answers status 0 until the port is listening.
            for (var waited = Stopwatch.StartNew(); Call("qryAC").Status != 200; Thread.Sleep(1000))
            {
                // Gives up when the script has exited or ten minutes have passed, and includes the
                // log in the failure message.
                if (process.HasExited || waited.Elapsed.TotalMinutes > 10)
                {
                    throw new Exception("the service did not start:\n" + File.ReadAllText(Run + ".log"));
                }
            }
        }

        /// <summary>
        /// Sends a GET when there is no body and a JSON POST otherwise. Text that looks like JSON
        /// is parsed, and anything else comes back as a JSON string token.
        /// </summary>
        public (int Status, JToken Json) Call(string method, object body = null, string authorization = null, string accountId = null, string languageId = null)
        {
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, "http://127.0.0.1:" + Port + "/MA.asmx/" + method);
            // ?? replaces only null, so an empty string or a malformed Bearer value is sent as
            // given rather than swapped for Basic.
            request.Headers.TryAddWithoutValidation("Authorization", authorization ?? Basic);
            if (accountId != null)
            {
                request.Headers.Add("accountId", accountId);
            }
            if (languageId != null)
            {
                request.Headers.Add("languageId", languageId);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            try
            {
                var response = http.SendAsync(request).Result;
                string text = response.Content.ReadAsStringAsync().Result;
                // A body of null parses to a token of type Null, which the check tests look for.
                return ((int)response.StatusCode, text.StartsWith("{") || text.StartsWith("[") || text.StartsWith("\"") || text == "null" ? JToken.Parse(text) : text);
            }
            catch (AggregateException)
            {
                // A refused connection surfaces as an AggregateException from .Result.
                return (0, null); // not listening yet
            }
        }

        // the answer of a call that must succeed
        public JToken Ok(string method, object body = null, string authorization = null, string accountId = null)
        {
            var answer = Call(method, body, authorization, accountId);
            Assert.True(answer.Status == 200, method + " answered " + answer.Status + ": " + answer.Json);
            return answer.Json;
        }

        // the message of a call that must fail
        public string Error(string method, object body = null, string authorization = null, string accountId = null)
        {
            var answer = Call(method, body, authorization, accountId);
            Assert.Equal(500, answer.Status);
            // The failure body must be a JSON object with an error field.
            return (string)answer.Json["error"];
        }

        // runs SQL on the service's database with the sqlite3 command
        public string Sql(string sql)
        {
            var sqlite = Process.Start(new ProcessStartInfo("sqlite3", "\"" + Path.Combine(Run, "IdServer.db") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Closing standard input ends the script, so sqlite3 runs it and exits.
            sqlite.StandardInput.Write(sql);
            sqlite.StandardInput.Close();
            // Reading all output before WaitForExit keeps a full pipe from blocking sqlite3.
            // Columns come out joined by "|", as in "sign@x|1".
            string output = sqlite.StandardOutput.ReadToEnd().Trim();
            sqlite.WaitForExit();
            return output;
        }

        // the messages the mail stand-in has received
        public string[] Mail()
        {
            // The files are named by number and sorted as integers, so 10.eml comes after 9.eml.
            return Directory.GetFiles(Path.Combine(Run, "mail"), "*.eml").OrderBy(x => int.Parse(Path.GetFileNameWithoutExtension(x))).Select(File.ReadAllText).ToArray();
        }

        // sets an appSetting in the Web.config the service runs with, and waits until the service has reloaded it
        public void Setting(string key, string value, Func<bool> reloaded)
        {
            string path = Path.Combine(Run, "Web.config");
            var config = System.Xml.Linq.XDocument.Load(path);
            // First throws when no add element has the key.
            config.Descendants("add").First(x => (string)x.Attribute("key") == key).SetAttributeValue("value", value);
            config.Save(path + ".new");
            File.Replace(path + ".new", path, null); // one rename, as the service's watcher expects
            Thread.Sleep(3000); // a request that comes while Mono unloads the application can hang
            // Checks reloaded every half second and fails the test after 60 seconds.
            for (var waited = Stopwatch.StartNew(); !reloaded(); Thread.Sleep(500))
            {
                Assert.True(waited.Elapsed.TotalSeconds < 60, "the service did not reload Web.config");
            }
        }

        public void Dispose()
        {
            // Sends the default kill signal to the script's process, then waits up to 30 seconds
            // before deleting its files.
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(30000);
            Directory.Delete(Run, true);
            File.Delete(Run + ".log");
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<Service>
    {
    }
}
