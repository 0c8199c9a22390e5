/*
 * Host context for a service process. Most of its state is static, so every instance shares it. A
 * subclass passes a config-provider URL, a proxy and a bootstrapper. Start registers types, reads
 * the application configuration over HTTP when a URL is set, and then initializes the
 * bootstrapper. WithSelfHosting opens a Nancy host from Application, so Application must already
 * be set. AsService runs the proxy under Topshelf and blocks until the host exits. Static REST
 * helpers send blocking requests through one shared HttpClient and deserialize JSON with a
 * resolver built on the container. Dispose clears the shared state.
 */
using Nancy.Hosting.Self;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Jalreren.Core.Configuration.Abstract.Application;
using Jalreren.Core.Configuration.Abstract.Core;
using Jalreren.Core.Service.Abstract.Context;
using Jalreren.Core.Service.Exceptions;
using static System.Environment;

using Newtonsoft.Json;
using Jalreren.Core.Service.Extension;
using Nancy.TinyIoc;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using Topshelf;

namespace Jalreren.Core.Service.Context
{
    public abstract class BaseContext : IContext, IDisposable
    {
        #region Fields

        /// <summary>
        /// Self Os Path
        /// </summary>
        private static String _path { get; set; }

        /// <summary>
        /// There is one host per process. StartSelfHosting creates it only while this is null, so
        /// later calls start nothing new.
        /// </summary>
        private static NancyHost _nancyHost { get; set; }

        private static Topshelf.Host _serviceHost { get; set; }

        /// <summary>
        /// Set by the constructor. A null or empty value makes Start skip the remote configuration
        /// read.
        /// </summary>
        private static string _configProviderBaseUrl { get; set; }

        /// <summary>
        /// Built in the constructor and used by ReadResponse for every typed REST result.
        /// </summary>
        private static JsonSerializerSettings _serializerSettings { get; set; }

        private static readonly ILog _log = LogManager.GetLogger("BaseContext");

        /// <summary>
        /// Shared by all REST helpers until Dispose releases it and sets it to null.
        /// </summary>
        private static HttpClient _httpClient { get; set; } = new HttpClient();

        #endregion

        #region Properties

        /// <summary>
        /// Dynamic, so members are bound at runtime. It starts as the global TinyIoC container and
        /// is handed to the contract resolver in the constructor.
        /// </summary>
        public static dynamic Container { get; set; } = TinyIoCContainer.Current;

        /// <summary>
        /// Service Manager Proxy
        /// </summary>
        internal static BaseProxy ServiceProxy { get; set; }

        /// <summary>
        /// Service Boostrapper
        /// </summary>
        internal static BaseBootstrapper Bootstrapper { get; set; }

        /// <summary>
        /// Service Title
        /// </summary>
        public static string AssemblyTitle { get; set; }

        /// <summary>
        /// Service Discription
        /// </summary>
        public static string AssemblyDescription { get; set; }

        /// <summary>
        /// Service Core Package
        /// </summary>
        public static string AssemblyProduct { get; set; }

        /// <summary>
        /// Service Id
        /// </summary>
        public static Guid? ApplicationId { get; set; }

        /// <summary>
        /// Filled by Start from the config provider. StartSelfHosting builds the host URI from its
        /// Protocol, Url and Port.
        /// </summary>
        public static Configuration.Abstract.Application.IApplication Application { get; set; }

        public static IContractResolver ContractResolver { get; set; }

        /// <summary>
        /// The only per-instance state. The proxy methods and the Topshelf callbacks update it.
        /// </summary>
        public ServiceStatus Status { get; set; }

        #endregion

        #region CTors

        /// <summary>
        /// The fields are static, so constructing a second context replaces the URL, resolver,
        /// settings, proxy and bootstrapper for the whole process.
        /// </summary>
        protected BaseContext(string configProviderBaseUrl, BaseProxy proxy, BaseBootstrapper bootstrapper)
        {
            _configProviderBaseUrl = configProviderBaseUrl;

            ContractResolver = new TinyContractResolver(Container);
            _serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = ContractResolver
            };

            Bootstrapper = bootstrapper;
            ServiceProxy = proxy;

            try
            {
                // The assembly attributes supply the Topshelf names. A missing title, product or
                // description leaves null, which AsService replaces with a fallback name.
                // SingleOrDefault throws if an attribute appears more than once.
                var entryAssembly = Assembly.GetEntryAssembly();
                AssemblyTitle = (entryAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute))
                    .SingleOrDefault() as AssemblyTitleAttribute)?.Title;
                AssemblyProduct = (entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute))
                    .SingleOrDefault() as AssemblyProductAttribute)?.Product;
                AssemblyDescription =
                    (entryAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute)).SingleOrDefault() as
                        AssemblyDescriptionAttribute)?.Description;
                // new Guid with a null string throws. If the entry assembly has no GuidAttribute,
                // control goes to the catch and ApplicationId stays unset, while the title,
                // product and description read above stay set.
                ApplicationId = new Guid((entryAssembly.GetCustomAttributes(typeof(GuidAttribute)).SingleOrDefault()
                    as GuidAttribute)?.Value);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so construction still finishes.
                _log.Error("Unexpected error while reading entry assembly info", ex);
            }
        }

        #endregion

        #region Methods

        private void StartSelfHosting()
        {
            if (_nancyHost == null)
            {
                Uri uri = null;
                try
                {
                    int port;
                    int.TryParse(Application.Port, out port);
                    uri = new UriBuilder(Application.Protocol, Application.Url, port).Uri;

                    _log.Info($"Starting hosting on '{uri}'");
                    _nancyHost = new NancyHost(new[] {uri});
                    _nancyHost.Start();


                    var msg = $"Hosting is started on '{uri}'. Ping -> {uri}api/v1/service/ping";
                    _log.Info(msg);
                    Console.WriteLine(msg);
                }
                catch (Exception ex)
                {
                    // Only errors from building the URI become InvalidServiceUri, which carries
                    // protocol, URL and port as detail and the application name when Application
                    // is an IEntity. A failure while starting the host is rethrown unchanged.
                    if (ex is ArgumentOutOfRangeException || ex is UriFormatException)
                    {
                        throw new InvalidServiceUri((Application as IEntity)?.Name)
                            {Detail = new { Application.Protocol, Application.Url, Application.Port }};
                    }
                    throw;
                }
            }
        }

        public void StartProxy()
        {
            // Status brackets the proxy call. If ServiceProxy.Start throws, Status stays Starting.
            Status = ServiceStatus.Starting;
            ServiceProxy.Start();
            Status = ServiceStatus.Started;
        }

        public void StopProxy()
        {
            // Same pattern as StartProxy: if ServiceProxy.Stop throws, Status stays Stopping.
            Status = ServiceStatus.Stopping;
            ServiceProxy.Stop();
            Status = ServiceStatus.Stopped;
        }

        public IContext Start()
        {
            _log.Info("Registering types '" + AssemblyProduct + "'");
            // Types are registered first and the bootstrapper is initialized last, with the
            // configuration read between them, so Initialize runs with Application already set. A
            // null bootstrapper skips both steps.
            Bootstrapper?.RegisterTypes();

            if (!String.IsNullOrEmpty(_configProviderBaseUrl))
            {
                _log.Info($"Start: Reading service configuration {AssemblyProduct}: {ApplicationId}");
                Application = Get<IApplication>(_configProviderBaseUrl, $"/application/{ApplicationId}");
            }

            _log.Info("Initializing bootstrapper '" + AssemblyProduct + "'");
            Bootstrapper?.Initialize();

            return this;
        }

        public IContext WithSelfHosting()
        {
            StartSelfHosting();
            return this;
        }

        /// <summary>
        /// Starts self-hosting first unless told not to, then blocks in Run until the Topshelf host
        /// exits.
        /// </summary>
        public ServiceExitCode AsService(bool withSelfHosting = true)
        {
            if (withSelfHosting)
            {
                WithSelfHosting();
            }

            _log.Info("Starting the service '" + AssemblyProduct + "'");
            _serviceHost = HostFactory.New(x =>
            {
                x.Service<BaseProxy>(s =>
                {
                    // Topshelf gets the shared ServiceProxy, so it drives the same instance that
                    // StartProxy and StopProxy use.
                    s.ConstructUsing(settings => ServiceProxy);
                    // Status becomes Started only after proxy.Start returns.
                    s.WhenStarted(proxy =>
                    {
                        proxy.Start();
                        Status = ServiceStatus.Started;
                    }
                    );
                    s.WhenStopped(proxy =>
                    {
                        Status = ServiceStatus.Stopping;
                        proxy.Stop();
                        Status = ServiceStatus.Stopped;
                    }
                    );
                    // Shutdown sets ShuttingDown, and no later state follows here.
                    s.WhenShutdown(proxy =>
                    {
                        Status = ServiceStatus.ShuttingDown;
                        proxy.Shutdown();
                    }
                    );
                });
                x.StartAutomatically();

                // Each name falls back to the same literal when its attribute was missing.
                x.SetServiceName(AssemblyProduct ?? "JalrerenUnknownService");
                x.SetDisplayName(AssemblyTitle ?? "JalrerenUnknownService");
                x.SetDescription(AssemblyDescription ?? "JalrerenUnknownService");

                x.RunAsNetworkService();
                // Logs the exception, then writes its source, message and stack trace, and those
                // of its inner exception, to the console.
                x.OnException(
                    (ex) =>
                    {
                        _log.Error("Unexpected error while starting the service", ex);

                        Console.WriteLine("!!! Unexpected error occured, quitting !!!");
                        Console.WriteLine("");
                        Console.WriteLine(ex.Source + " " + ex.Message);
                        Console.WriteLine(ex.StackTrace ?? "");
                        Console.WriteLine("");
                        Console.WriteLine($"{ex.InnerException?.Source} {ex.InnerException?.InnerException}");
                        Console.WriteLine(ex.InnerException?.StackTrace ?? "");
                    }
                );
            });

            Status = ServiceStatus.Starting;
            _log.Info("'" + AssemblyProduct + "' service is starting");
            // Run blocks for the life of the service. Status is set to Stopped once it returns.
            var exitCode = _serviceHost.Run();
            Status = ServiceStatus.Stopped;
            _log.Info("'" + AssemblyProduct + "' service is stopped with '" + exitCode.ToString() + "' code");

            ServiceExitCode code;

            // The exit code is matched by name. A Topshelf code whose name ServiceExitCode lacks
            // leaves code at its default value, because TryParse sets the out value to default
            // when it fails.
            Enum.TryParse(exitCode.ToString(), out code);
            return code;
        }

        public static string Path
        {
            get
            {
                // Read lazily from the current directory on the first access and cached after
                // that, so a later change of directory does not affect it.
                if (String.IsNullOrEmpty(_path))
                {
                    _path = CurrentDirectory;
                }
                return _path;
            }
        }

        public static string ConstructRelativePath(params string[] param)
        {
            // Example: Path C:\svc with "conf" and "a.json" gives C:\svc\conf\a.json. As
            // Path.Combine does, a rooted part discards every part before it.
            return System.IO.Path.Combine(new[] { Path }.Concat(param).ToArray());
        }

        #region Rest Communication

        private static HttpResponseMessage GetResponse(string servicePath, string resourcePath, string requestType = "GET", HttpContent postData = null, IEnumerable<KeyValuePair<string, string>> header = null)
        {
            string combined = servicePath.Trim('/') + "/" + resourcePath.Trim('/');
            // Builds a new message for each send and copies every header pair onto its request
            // headers.
            HttpRequestMessage Request(HttpMethod method, HttpContent content = null)
            {
                var request = new HttpRequestMessage(method, new Uri(combined)) { Content = content };
                header?.ToList().ForEach(h => request.Headers.Add(h.Key, h.Value));
                return request;
            }

            HttpResponseMessage response = null;

            try
            {
                // Only POST, GET and DELETE are handled, and only POST attaches postData.
                switch (requestType)
                {
                    case "POST":
                        response = _httpClient.SendAsync(Request(HttpMethod.Post, postData)).GetAwaiter().GetResult();
                        break;
                    case "GET":
                        response = _httpClient.SendAsync(Request(HttpMethod.Get)).GetAwaiter().GetResult();
                        break;
                    case "DELETE":
                        response = _httpClient.SendAsync(Request(HttpMethod.Delete)).GetAwaiter().GetResult();
                        break;
                }

                // A non-success response is disposed, then status 550 becomes DataAccessException
                // and any other failure becomes ResourceNotFoundException, both with the resource
                // path as detail.
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    if (((int) response.StatusCode).Equals(550))
                    {
                        throw new DataAccessException(servicePath){Detail = new { resourcePath }};
                    }
                    else
                    {
                        throw new ResourceNotFoundException(servicePath) { Detail = new { resourcePath } };
                    }
                }
            }
            catch (Exception ex)
            {
                // When the caught exception's inner exception is a WebException, it is reported as
                // ServiceUnavailableException. Every other exception, including the two thrown
                // above, goes out through the else branch.
                if (ex.InnerException is System.Net.WebException)
                {
                    throw new ServiceUnavailableException(servicePath) {InnerEx = ex};
                }
                else
                {
                    throw ex;
                }
            }

            return response;
        }

        /// <summary>
        /// Copies the body into a MemoryStream rewound to position 0, so the stream outlives the
        /// disposed response. The caller owns it and must dispose it.
        /// </summary>
        public static Stream GetStream(string servicePath, string resourcePath)
        {
            try
            {
                using (HttpResponseMessage response = GetResponse(servicePath, resourcePath))
                {
                    using (var result = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                    {
                        var memoryStream = new MemoryStream();
                        result.CopyToAsync(memoryStream).GetAwaiter().GetResult();
                        memoryStream.Position = 0;
                        return memoryStream;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the whole body as a string. Any deserialization failure is reported as
        /// IocResolveException naming R, with the original exception inside.
        /// </summary>
        private static R ReadResponse<R>(HttpResponseMessage response)
        {
            var result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            try
            {
                return JsonConvert.DeserializeObject<R>(result, _serializerSettings);
            }
            catch (Exception ex)
            {
                throw new IocResolveException(AssemblyProduct) {Detail = new { Type = typeof(R).ToString() }, InnerEx = ex};
            }
        }

        /// <summary>
        /// The response is disposed after it is read, so the caller receives only the deserialized
        /// value.
        /// </summary>
        public static R Get<R>(string servicePath, string resourcePath, IEnumerable<KeyValuePair<string, string>> header = null)
        {
            using (HttpResponseMessage response = GetResponse(servicePath, resourcePath, "GET", null, header))
            {
                return ReadResponse<R>(response);
            }
        }

        public static R Post<R>(string servicePath, string resourcePath, HttpContent postData, IEnumerable<KeyValuePair<string, string>> header = null)
        {
            using (HttpResponseMessage response = GetResponse(servicePath, resourcePath, "POST", postData, header))
            {
                return ReadResponse<R>(response);
            }
        }

        /// <summary>
        /// GetResponse attaches postData only for POST, so no body is sent with this DELETE.
        /// </summary>
        public static R Delete<R>(string servicePath, string resourcePath, HttpContent postData, IEnumerable<KeyValuePair<string, string>> header = null)
        {
            using (HttpResponseMessage response = GetResponse(servicePath, resourcePath, "DELETE", postData, header))
            {
                return ReadResponse<R>(response);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clears the static state, so it affects every context in the process. The proxy,
        /// bootstrapper and container references are dropped without calling them, while the Nancy
        /// host is stopped and Application is disposed.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
            _httpClient = null;

            _nancyHost?.Stop();
            _nancyHost = null;

            ServiceProxy = null;
            Bootstrapper = null;
            Container = null;

            Application?.Dispose();
            Application = null;
        }

        #endregion

        #endregion
    }
}
