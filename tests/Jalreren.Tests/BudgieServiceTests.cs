/*
 * Starts the built video chat service and its two helper programs under mono once for the whole
 * test class, through an xUnit class fixture, then drives its HTTP routes with one shared client.
 * RunningService starts the configuration provider, then the OpenVidu program, then the service.
 * Each time it waits until that program's port accepts a TCP connection, and Dispose kills
 * whichever processes are still running. All tests share these processes, so a test that kills
 * OpenVidu starts it again before it ends. The token test reads OpenVidu's redirected output to
 * see what the service sent it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalreren.Tests
{
    /// <summary>
    /// The built video chat service, started as the README starts it, with the configuration
    /// provider and OpenVidu stand-ins.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        /// <summary>
        /// The build configuration of this assembly, taken from its attribute, picks the matching
        /// bin folder of the other projects.
        /// </summary>
        private static readonly string Configuration = typeof(RunningService).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
        private readonly List<Process> _processes = new List<Process>();

        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        public static readonly string ServiceFolder = Program("Jalreren.Budgie.Service", "");

        public HttpClient Client { get; } = new HttpClient { BaseAddress = new Uri("http://localhost:39005") };

        public Process OpenVidu { get; private set; }

        public RunningService()
        {
            // The configuration provider gets the OpenVidu address as an argument and is waited
            // for on the default port 39001. The service starts last, once both programs it talks
            // to accept connections.
            Start(Program("stubs/ConfigProvider", "ConfigProvider.exe"), "OpenVidu:OpenViduServerUrl=http://localhost:4443");
            StartOpenVidu();
            Start(Path.Combine(ServiceFolder, "Jalreren.Budgie.Service.exe"), "", 39005);
        }

        public void StartOpenVidu()
        {
            OpenVidu = Start(Program("stubs/OpenVidu", "OpenVidu.exe"), "\"<openvidu-secret>\"", 4443);
        }

        /// <summary>
        /// Walks up one folder per call until one holds Backend.slnx. The trailing '/' is trimmed
        /// first so that GetDirectoryName returns the parent and not the same folder again.
        /// </summary>
        private static string FindRoot(string folder) => File.Exists(Path.Combine(folder, "Backend.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));

        /// <summary>
        /// For example, Program("stubs/OpenVidu", "OpenVidu.exe") gives
        /// Root/stubs/OpenVidu/bin/&lt;Configuration&gt;/net48/OpenVidu.exe, and an empty file name
        /// gives just the folder.
        /// </summary>
        private static string Program(string project, string file) => Path.Combine(Root, project, "bin", Configuration, "net48", file);

        private Process Start(string program, string arguments, int port = 39001)
        {
            // The path is quoted for mono. Standard output is redirected so a test can read what
            // OpenVidu prints.
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{program}\" {arguments}") { UseShellExecute = false, RedirectStandardOutput = true });
            _processes.Add(process);
            // Retries the connection up to 300 times, 200 ms apart, which is about a minute. Once
            // the tries run out or the process has exited, the filter no longer matches and the
            // SocketException leaves the constructor.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("localhost", port).Close();
                    return process;
                }
                catch (SocketException) when (tries < 300 && !process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            // Processes that already exited, such as an OpenVidu that a test killed, are skipped.
            _processes.Where(p => !p.HasExited).ToList().ForEach(p => p.Kill());
        }
    }

    public class BudgieServiceTests : IClassFixture<RunningService>
    {
        private readonly RunningService _service;

        public BudgieServiceTests(RunningService service)
        {
            _service = service;
        }

        /// <summary>
        /// Blocks on the result. GetStringAsync throws when the status is not a success.
        /// </summary>
        private string Get(string path) => _service.Client.GetStringAsync(path).Result;

        private HttpResponseMessage Post(string path, HttpContent body) => _service.Client.PostAsync(path, body).Result;

        /// <summary>
        /// Returns the page body whatever the status, so an error page can be checked like a normal
        /// one.
        /// </summary>
        private string Login(string userName) => Post("/home/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["UserName"] = userName, ["Tckn"] = "12345678901", ["TelNo"] = "5550000000"
        })).Content.ReadAsStringAsync().Result;

        [Fact]
        public void Service_routes_answer_ping_health_stop_start_and_restart()
        {
            Assert.Equal("Jalreren.Budgie.Service.exe service is up and running...", Get("/api/v1/service/ping"));
            Assert.Equal("\"\"", Get("/api/v1/service/health/1"));
            Assert.Equal("Jalreren.Budgie.Service.exe service is stopped...", Get("/api/v1/service/stop"));
            Assert.Equal("Jalreren.Budgie.Service.exe service is started...", Get("/api/v1/service/start"));
            Assert.Equal("Jalreren.Budgie.Service.exe service is restarted...", Get("/api/v1/service/restart"));
        }

        [Fact]
        public void Session_and_its_token_come_from_the_OpenVidu_server()
        {
            // The service answers the session as JSON with an "Id" field.
            var session = (string)JObject.Parse(Get("/api/v1/service/session"))["Id"];
            Assert.StartsWith("ses_", session);

            var token = Post("/api/v1/service/token/" + session, new StringContent("{\"user\":\"ali\"}"));
            Assert.StartsWith("tok_", (string)JObject.Parse(token.Content.ReadAsStringAsync().Result)["Token"]);

            var userData = "{\"user\":\"\u015e\u00fckr\u00fc\"}";
            var named = (string)JObject.Parse(Post("/api/v1/service/token/" + session, new StringContent(userData)).Content.ReadAsStringAsync().Result)["Token"];
            string line;
            // Reads OpenVidu's output line by line until the line that reports this token. If the
            // output ends first, ReadLine yields null and the StartsWith call throws.
            while (!(line = _service.OpenVidu.StandardOutput.ReadLine()).StartsWith("Token " + named))
            {
            }
            // The last word of that line is Base64 of the data the service passed on. Comparing it
            // checks that non-ASCII text survives as UTF-8.
            Assert.Equal(userData, Encoding.UTF8.GetString(Convert.FromBase64String(line.Substring(line.LastIndexOf(' ') + 1))));

            // An unknown session gives status 500, and the reason phrase ends with the quoted
            // OpenVidu address.
            var unknown = Post("/api/v1/service/token/nosuchsession", new StringContent("{}"));
            Assert.Equal(500, (int)unknown.StatusCode);
            Assert.EndsWith("'http://localhost:4443'", unknown.ReasonPhrase);
        }

        [Fact]
        public void Home_shows_the_login_form()
        {
            var page = Get("/home/");
            Assert.Contains("action=\"/home/login\"", page);
            Assert.Contains("name=\"TelNo\"", page);
            Assert.DoesNotContain("@Model", page);
        }

        [Fact]
        public void Logins_and_join_share_the_demo_session()
        {
            var first = Login("ali");
            Assert.Contains("User: ali", first);
            Assert.Contains("Session: demo", first);
            Assert.Contains("Token: tok_", first);
            Assert.Contains("Session: demo", Login("veli"));

            var joined = Get("/home/join");
            Assert.Contains("User: user2", joined);
            Assert.Contains("Session: demo", joined);
        }

        [Fact]
        public void Login_without_the_OpenVidu_server_shows_the_error_on_the_login_page()
        {
            // WaitForExit makes sure the port is closed before the login runs.
            _service.OpenVidu.Kill();
            _service.OpenVidu.WaitForExit();
            try
            {
                var page = Login("ali");
                Assert.Contains("action=\"/home/login\"", page);
                // The message is matched in the HTML-encoded form the page renders.
                Assert.Contains("Sunucu ba&#287;lant&#305;s&#305; sa&#287;lanamad&#305;.", page);
            }
            finally
            {
                // The other tests share this fixture, so OpenVidu is restarted even on failure.
                // StartOpenVidu waits until port 4443 answers again.
                _service.StartOpenVidu();
            }
        }

        [Fact]
        public void Files_of_the_scripts_folder_are_served()
        {
            var folder = Path.Combine(RunningService.ServiceFolder, "scripts");
            // The file is written while the service runs, so the service must read the scripts
            // folder on each request.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "probe.js"), "var probe = 1;");
            Assert.Equal("var probe = 1;", Get("/scripts/probe.js"));
            Assert.Equal(404, (int)_service.Client.GetAsync("/scripts/missing.js").Result.StatusCode);
        }
    }
}
