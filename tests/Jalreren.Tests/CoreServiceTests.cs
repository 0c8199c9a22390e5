/*
 * Tests the shared service library. BaseContext's REST helpers are checked against a local
 * HttpListener echo server, including their headers under concurrency and how failed answers map
 * to exceptions. Other tests cover self-hosting on a port already in use, and the service routes
 * that refuse stop, start and restart for non-local callers. The rest cover the Hashtable and
 * Nancy response extensions, transaction request ids, and the messages and Data of the service
 * exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalreren.Core.Service.Communication;
using Jalreren.Core.Service.Context;
using Jalreren.Core.Service.Exceptions;
using Jalreren.Core.Service.Extension;
using Jalreren.Core.Service.Api;
using Nancy;
using Nancy.Hosting.Self;
using Newtonsoft.Json;
using Xunit;

namespace Jalreren.Tests
{
    public class CoreServiceTests
    {
        /// <summary>
        /// The remote side of the REST helpers: /status/{code} answers that status, /text a body that
        /// is not JSON, anything else the method, body and Authorization header it got, as JSON.
        /// </summary>
        private static readonly string Remote = StartRemote();

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, whose number is read and then released for
            // the caller to use.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var number = ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            return number;
        }

        private static string StartRemote()
        {
            // HttpListener prefixes must end with '/'.
            var url = $"http://localhost:{FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    // Serves one request at a time, so concurrent calls wait in the listener's
                    // queue.
                    var context = listener.GetContext();
                    var path = context.Request.Url.AbsolutePath;
                    var answer = path == "/text" ? "not json" : JsonConvert.SerializeObject(new Dictionary<string, string>
                    {
                        ["method"] = context.Request.HttpMethod,
                        ["body"] = new StreamReader(context.Request.InputStream).ReadToEnd(),
                        ["authorization"] = context.Request.Headers["Authorization"]
                    });
                    // For example, "/status/404" yields Substring(8) = "404", and the answer gets
                    // that status with the echo body.
                    context.Response.StatusCode = path.StartsWith("/status/") ? int.Parse(path.Substring(8)) : 200;
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        [Fact]
        public void Rest_helpers_send_the_request_and_read_the_answer()
        {
            var header = new[] { new KeyValuePair<string, string>("Authorization", "Basic abc") };
            var posted = BaseContext.Post<Dictionary<string, string>>(Remote, "/echo", new StringContent("hello"), header);
            Assert.Equal("POST", posted["method"]);
            Assert.Equal("hello", posted["body"]);
            Assert.Equal("Basic abc", posted["authorization"]);
            Assert.Equal("GET", BaseContext.Get<Dictionary<string, string>>(Remote, "echo")["method"]);
            Assert.Equal("DELETE", BaseContext.Delete<Dictionary<string, string>>(Remote, "/echo", null)["method"]);
            using (var reader = new StreamReader(BaseContext.GetStream(Remote, "/echo")))
            {
                Assert.Contains("\"method\":\"GET\"", reader.ReadToEnd());
            }
        }

        [Fact]
        public void Rest_helpers_send_each_callers_own_headers_at_the_same_time()
        {
            // Runs 200 calls, at most 8 at once, each with its own header. Each answer must carry
            // the header of its own call, which a header shared between concurrent calls would
            // break.
            Parallel.For(0, 200, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i =>
            {
                var header = new[] { new KeyValuePair<string, string>("Authorization", "Basic " + i) };
                Assert.Equal("Basic " + i, BaseContext.Get<Dictionary<string, string>>(Remote, "/echo", header)["authorization"]);
            });
        }

        [Fact]
        public void Rest_helpers_turn_failed_answers_into_service_exceptions()
        {
            // Status 550 maps to DataAccessException and 404 to ResourceNotFoundException, which
            // carries the path in Data. GetStream maps 500 to ResourceNotFoundException, and a
            // body that is not JSON gives IocResolveException.
            Assert.Throws<DataAccessException>(() => BaseContext.Get<object>(Remote, "/status/550"));
            var notFound = Assert.Throws<ResourceNotFoundException>(() => BaseContext.Post<object>(Remote, "/status/404", new StringContent("")));
            Assert.Equal("/status/404", notFound.Data["resourcePath"]);
            Assert.Throws<ResourceNotFoundException>(() => BaseContext.GetStream(Remote, "/status/500"));
            Assert.Throws<IocResolveException>(() => BaseContext.Get<Dictionary<string, string>>(Remote, "/text"));
        }

        /// <summary>
        /// Exists only to create a BaseContext, with all three constructor arguments null, so
        /// WithSelfHosting can be called on it.
        /// </summary>
        private class Context : BaseContext
        {
            public Context() : base(null, null, null)
            {
            }
        }

        [Fact]
        public void Self_hosting_that_cannot_listen_stops_the_start()
        {
            // Holds a system-chosen port open so that self-hosting on that port cannot bind.
            // BaseContext.Application is static and stays set after this test.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            BaseContext.Application = new Jalreren.Core.Configuration.Model.Application.Application
            {
                Protocol = "http", Url = "localhost", Port = ((IPEndPoint)taken.LocalEndpoint).Port.ToString()
            };
            try
            {
                Assert.Throws<SocketException>(() => new Context().WithSelfHosting());
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void Service_routes_stop_start_and_restart_only_for_this_machine()
        {
            // Takes the first non-loopback IPv4 address, so the requests do not come from
            // loopback. First throws if the machine has no such address.
            var address = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .First(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            var url = $"http://{address}:{FreePort()}/";
            // Nancy finds its modules among the loaded assemblies, so ServiceApi's assembly must
            // already be loaded when the host starts.
            Assert.Contains(typeof(ServiceApi).Assembly, AppDomain.CurrentDomain.GetAssemblies());
            var host = new NancyHost(new Uri(url));
            host.Start();
            try
            {
                var client = new HttpClient { BaseAddress = new Uri(url) };
                // The ping answers 200 even from a non-loopback address, while the three control
                // routes answer 403.
                Assert.Equal(200, (int)client.GetAsync("api/v1/service/ping").Result.StatusCode);
                foreach (var route in new[] { "stop", "start", "restart" })
                {
                    Assert.Equal(403, (int)client.GetAsync("api/v1/service/" + route).Result.StatusCode);
                }
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void AddRange_adds_the_entries_under_text_keys()
        {
            var dictionary = new Hashtable();
            // AddRange returns the same table and stores the int key 1 under the text key "1". A
            // null list returns null, and adding "1" a second time throws ArgumentException.
            Assert.Same(dictionary, dictionary.AddRange(new List<DictionaryEntry> { new DictionaryEntry(1, "one") }));
            Assert.Equal("one", dictionary["1"]);
            Assert.Null(dictionary.AddRange(null));
            Assert.Throws<ArgumentException>(() => dictionary.AddRange(new List<DictionaryEntry> { new DictionaryEntry("1", "again") }));
        }

        [Fact]
        public void FromByteArray_answers_the_bytes_as_they_are()
        {
            // Without a content type the response is application/octet-stream, and the second
            // argument replaces it.
            var response = new NancyModule().Response.FromByteArray(new byte[] { 1, 2, 3 });
            var body = new MemoryStream();
            response.Contents(body);
            Assert.Equal(new byte[] { 1, 2, 3 }, body.ToArray());
            Assert.Equal("application/octet-stream", response.ContentType);
            Assert.Equal("image/png", new NancyModule().Response.FromByteArray(new byte[0], "image/png").ContentType);
        }

        [Fact]
        public void Transaction_counts_the_requests_of_its_session()
        {
            var session = Guid.NewGuid();
            var transaction = new Transaction(session);
            // ToString gives "<session>-<request id>". The id starts at 1, and each chained
            // IncRequestId adds one, so two calls give 3.
            Assert.Equal($"{session}-1", transaction.ToString());
            transaction.TransData.IncRequestId().IncRequestId();
            Assert.Equal($"{session}-3", transaction.ToString());
            // The second constructor argument sets the starting request id.
            Assert.Equal(7, new Transaction(session, 7).TransData.RequestId);
            Assert.NotNull(new Transaction().TransData.SessionId);
        }

        [Fact]
        public void BaseException_names_the_service_and_keeps_the_detail()
        {
            // The properties of the anonymous Detail object show up as entries of Data, keyed by
            // property name. The message ends with the quoted address.
            var exception = new ServiceUnavailableException("http://remote") { Detail = new { resourcePath = "/x", attempt = 2 } };
            Assert.Equal("Servise ulaşım sağlanamadı: 'http://remote'", exception.Message);
            Assert.Equal("/x", exception.Data["resourcePath"]);
            Assert.Equal(2, exception.Data["attempt"]);
            // Without an argument the quoted part of the message is empty.
            Assert.Equal(": ''", new InvalidTransHeaderException().Message);
        }
    }
}
