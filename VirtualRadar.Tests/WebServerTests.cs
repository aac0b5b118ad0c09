/*
 * Runs the real web server against a temporary configuration folder and drives it over HTTP. One
 * ServerFixture is shared by every test in WebServerTests, so each test first calls Configure,
 * which rewrites Configuration.xml and blocks until the log shows the server listening again.
 * Requests go through Get, which returns error responses instead of throwing. Assertions check
 * status codes, bodies and the captured log text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Practices.Unity;
using VirtualRadar.Interface;
using VirtualRadar.Interface.Configuration;
using VirtualRadar.Library;
using Xunit;

namespace VirtualRadar.Tests
{
    /// <summary>
    /// Starts the server as Program does, with its configuration in a folder of the tests' own.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "VirtualRadarTests-" + Guid.NewGuid());
        internal readonly StringBuilder LogText = new StringBuilder();
        internal readonly WebServer Server;

        public ServerFixture()
        {
            Directory.CreateDirectory(Folder);
            // The log and the configuration folder are set before StartWebServer, so the server
            // writes to LogText and reads its settings from Folder.
            Program.Log = TextWriter.Synchronized(new StringWriter(LogText));
            IocContainer.Container.Resolve<IConfigurationStorage>().Folder = Folder;
            Server = Program.StartWebServer();
        }

        public void Dispose()
        {
            Server.Stop();
            Server.Dispose();
            Directory.Delete(Folder, true);
        }

        internal string Log
        {
            // Reads the builder under a lock on the synchronized writer that fills it, so a read
            // does not overlap a write.
            get { lock(Program.Log) return LogText.ToString(); }
        }

        /// <summary>
        /// Writes Configuration.xml and waits until the running server has restarted with it.
        /// </summary>
        internal void Configure(string outlinesFolder, string scheme = "Anonymous", string user = null, string password = null)
        {
            // With no password, no hash element is written. Otherwise the Buffer is the Base64 of
            // the SHA-256 of the password's UTF-8 bytes.
            var hash = password == null ? "" : String.Format("<BasicAuthenticationPasswordHash><Buffer>{0}</Buffer></BasicAuthenticationPasswordHash>",
                Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password))));
            // Counting the 'Listening on' lines before the write lets the wait below detect a new
            // one, which shows the server has restarted.
            var restarts = Regex.Matches(Log, "Listening on").Count;
            File.WriteAllText(Path.Combine(Folder, ConfigurationStorage.FileName), String.Format(
                "<Configuration><WebServerSettings><AuthenticationScheme>{0}</AuthenticationScheme><BasicAuthenticationUser>{1}</BasicAuthenticationUser>{2}</WebServerSettings>" +
                "<BaseStationSettings><OutlinesFolder>{3}</OutlinesFolder></BaseStationSettings></Configuration>", scheme, user, hash, outlinesFolder));
            Assert.True(WaitFor(() => Regex.Matches(Log, "Listening on").Count > restarts), "the server did not restart");
            Thread.Sleep(500);
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then returns one last
            // evaluation.
            for(var i = 0;i < 100 && !condition();++i) Thread.Sleep(100);
            return condition();
        }

        internal string MakeOutlinesFolder(params string[] nameAndTextPairs)
        {
            // Each call makes a new GUID-named subfolder. The arguments alternate file name and
            // file text, so their count must be even.
            var folder = Path.Combine(Folder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            for(var i = 0;i < nameAndTextPairs.Length;i += 2) File.WriteAllText(Path.Combine(folder, nameAndTextPairs[i]), nameAndTextPairs[i + 1]);
            return folder;
        }

        internal static string Url(string address)
        {
            return WebServer.LocalAddress + "/" + address;
        }

        internal HttpWebResponse Get(string address, string user = null, string password = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url(address));
            // Redirects are not followed, so a 302 and its Location can be checked, and each
            // request opens its own connection.
            request.AllowAutoRedirect = false;
            request.KeepAlive = false;
            // Basic credentials are the Base64 of the UTF-8 'user:password'.
            if(user != null) request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            try {
                return (HttpWebResponse)request.GetResponse();
            } catch(WebException ex) when (ex.Response != null) {
                return (HttpWebResponse)ex.Response;
            }
        }

        internal string GetText(string address)
        {
            using(var response = Get(address))
            using(var reader = new StreamReader(response.GetResponseStream())) {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// A page that sends back the value of one field of a posted form, as a page built on WebPage reads it.
    /// </summary>
    class FormFieldPage : WebPage
    {
        public override string Address { get { return "Field.txt"; } }
        public override List<string> Addresses { get { return null; } }

        public override WebContentClassification ServePage(string page, HttpListenerContext context, string mimeType, Configuration configuration)
        {
            // Takes the value named 'text' from the posted name-value pairs and sends it back,
            // classified as Json.
            SendText(context, GetNameValuePairValue(GetPostContent(context), "text"));
            return WebContentClassification.Json;
        }
    }

    public class WebServerTests : IClassFixture<ServerFixture>
    {
        private ServerFixture _Server;

        public WebServerTests(ServerFixture server)
        {
            _Server = server;
        }

        private HttpStatusCode Status(string address, string user = null, string password = null)
        {
            using(var response = _Server.Get(address, user, password)) return response.StatusCode;
        }

        [Fact]
        public void Outlines_json_lists_the_line_outlines_of_the_folder_and_logs_bad_files()
        {
            // Coast.out gives two sets split by the empty braces line. Logo.out is type 1 and is
            // left out. Broken.out has three values on a line and is logged. Other.txt is skipped
            // because of its extension.
            _Server.Configure(_Server.MakeOutlinesFolder("Coast.out", "1,2\n3.5 4\n{}\n5,6", "Logo.out", "$TYPE=1\n1,1", "Broken.out", "1,2,3", "Other.txt", "7,8"));

            var nl = Environment.NewLine;
            // The address differs in case and has a query ending in .htm, yet it still reaches the
            // outlines page. Only line outlines appear, with oType 0.
            Assert.Equal("{" + nl + "  outlines: [" + nl + "  { name: \"Coast\", oType:0, sets: [ [ 1,2,3.5,4 ], [ 5,6 ] ] }" + nl + "  ]" + nl + "}" + nl, _Server.GetText("OUTLINES.JSON?x=1.htm"));
            Assert.Contains("Broken.out", _Server.Log);
        }

        [Fact]
        public void Unknown_addresses_give_404_and_the_root_redirects_only_to_a_default_page()
        {
            _Server.Configure(null);

            Assert.Equal(HttpStatusCode.NotFound, Status("Missing.json"));
            // With no DefaultAddressWorker the root has no page to go to and gives 404.
            Assert.Equal(HttpStatusCode.NotFound, Status(""));
            _Server.Server.DefaultAddressWorker = context => "Outlines.json";
            try {
                using(var response = _Server.Get("")) {
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                    // The worker's result becomes a 302 to that page under /VirtualRadar on the
                    // server's port.
                    Assert.EndsWith(":" + WebServer.Port + "/VirtualRadar/Outlines.json", response.Headers["Location"]);
                }
            } finally {
                _Server.Server.DefaultAddressWorker = null;
            }
        }

        [Fact]
        public void Basic_authentication_serves_only_the_configured_user_with_the_right_password()
        {
            _Server.Configure(null, "Basic", "alice", "s3cret");

            // No credentials and a wrong password both get 401 with a Basic challenge, and another
            // user with the right password is refused too.
            using(var response = _Server.Get("Outlines.json")) {
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.StartsWith("Basic", response.Headers["WWW-Authenticate"]);
            }
            using(var response = _Server.Get("Outlines.json", "alice", "wrong")) {
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.StartsWith("Basic", response.Headers["WWW-Authenticate"]);
            }
            Assert.Equal(HttpStatusCode.Unauthorized, Status("Outlines.json", "bob", "s3cret"));
            Assert.Equal(HttpStatusCode.OK, Status("Outlines.json", "alice", "s3cret"));
            Assert.Equal(HttpStatusCode.OK, Status("Outlines.json", "alice", "s3cret"));
        }

        [Fact]
        public void Without_a_hash_any_password_of_the_user_is_served_until_a_restart_clears_the_cache()
        {
            _Server.Configure(null, "Basic", "carol");
            // With no hash configured the named user is served whatever the password, and other
            // users are refused.
            Assert.Equal(HttpStatusCode.OK, Status("Outlines.json", "carol", "anything"));
            Assert.Equal(HttpStatusCode.Unauthorized, Status("Outlines.json", "dave", "anything"));

            // Configure waits for the restart, after which the new hash applies and the earlier
            // password is refused.
            _Server.Configure(null, "Basic", "carol", "s3cret");
            Assert.Equal(HttpStatusCode.Unauthorized, Status("Outlines.json", "carol", "anything"));
            Assert.Equal(HttpStatusCode.OK, Status("Outlines.json", "carol", "s3cret"));
        }

        [Fact]
        public void Editing_the_configuration_changes_the_outlines_folder_without_a_restart()
        {
            _Server.Configure(_Server.MakeOutlinesFolder("First.out", "1,1"));
            Assert.Contains("First", _Server.GetText("Outlines.json"));

            // The second folder replaces the first once the server restarts, so only its outline
            // is listed.
            _Server.Configure(_Server.MakeOutlinesFolder("Second.out", "2,2"));
            var text = _Server.GetText("Outlines.json");
            Assert.Contains("Second", text);
            Assert.DoesNotContain("First", text);
        }

        [Fact]
        public void A_posted_form_field_keeps_its_encoded_ampersands_and_equals_signs()
        {
            _Server.Configure(null);
            var page = new FormFieldPage();
            _Server.Server.AddWebPage(page);
            try {
                using(var client = new WebClient()) {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // In the form body '+' decodes to a space, and %26, %3D and %2B decode to '&',
                    // '=' and '+', giving 'salt & pepper=1+1'. The 'other' field is ignored.
                    Assert.Equal("salt & pepper=1+1", client.UploadString(ServerFixture.Url("Field.txt"), "text=salt+%26+pepper%3D1%2B1&other=2"));
                }
            } finally {
                _Server.Server.RemoveWebPage(page);
            }
        }

        [Fact]
        public void Each_request_is_logged()
        {
            _Server.Configure(null);
            // The GUID query makes the expected log line unique to this request.
            var address = "Outlines.json?" + Guid.NewGuid();

            _Server.GetText(address);

            // Polls for a line naming the full address and the loopback client, and uses the whole
            // log as the failure message.
            Assert.True(ServerFixture.WaitFor(() => _Server.Log.Contains("Served " + address + " to 127.0.0.1")), _Server.Log);
        }
    }
}
