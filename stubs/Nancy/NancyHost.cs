// Stand-in for Nancy.Hosting.Self and Nancy's bootstrapper and conventions, which no package
// registry here serves: an HttpListener that serves the favicon, the static folders, then the
// routes of every module, and renders views/{name}.sshtml for a view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Nancy.Conventions;
using Nancy.Responses.Negotiation;

namespace Nancy
{
    public class DefaultNancyBootstrapper
    {
        /// <summary>
        /// Null here, so no favicon is served unless a bootstrapper overrides it, whereas Nancy's
        /// own bootstrapper returns its built-in icon.
        /// </summary>
        protected internal virtual byte[] FavIcon => null;

        protected internal virtual void ConfigureConventions(NancyConventions nancyConventions)
        {
        }
    }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        /// <summary>
        /// Starts with no static folders, unlike Nancy's conventions, which serve a Content folder
        /// by default.
        /// </summary>
        public StaticContentsConventions StaticContentsConventions { get; } = new StaticContentsConventions();
    }

    public class StaticContentsConventions
    {
        internal readonly List<(string RequestedPath, string ContentPath, string[] AllowedExtensions)> Directories =
            new List<(string, string, string[])>();

        /// <summary>
        /// Serves the files of contentPath, relative to the program's folder, under requestedPath;
        /// only those with allowedExtensions when any are given.
        /// </summary>
        public void AddDirectory(string requestedPath, string contentPath, params string[] allowedExtensions)
        {
            Directories.Add((requestedPath.TrimEnd('/'), contentPath, allowedExtensions));
        }
    }
}

namespace Nancy.Hosting.Self
{
    public class NancyHost
    {
        private static readonly string Root = AppDomain.CurrentDomain.BaseDirectory;
        private readonly HttpListener _listener = new HttpListener();
        private readonly NancyConventions _conventions = new NancyConventions();
        private readonly List<(Type Module, int Index, string Method, Regex Path)> _routes = new List<(Type, int, string, Regex)>();
        private DefaultNancyBootstrapper _bootstrapper;

        public NancyHost(params Uri[] baseUris)
        {
            foreach (var uri in baseUris)
            {
                _listener.Prefixes.Add(uri.ToString());
            }
        }

        /// <summary>
        /// Takes the most derived bootstrapper and every module of the loaded assemblies.
        /// </summary>
        public void Start()
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract).ToList();
            int Depth(Type type) => type == null ? 0 : 1 + Depth(type.BaseType);
            _bootstrapper = (DefaultNancyBootstrapper)Activator.CreateInstance(
                types.Where(typeof(DefaultNancyBootstrapper).IsAssignableFrom).OrderByDescending(Depth).First());
            _bootstrapper.ConfigureConventions(_conventions);
            foreach (var type in types.Where(typeof(NancyModule).IsAssignableFrom))
            {
                var routes = ((NancyModule)Activator.CreateInstance(type)).Routes;
                for (var i = 0; i < routes.Count; i++)
                {
                    // Only plain {name} segments become captures; unlike Nancy, constraints such
                    // as {id:int} and optional segments stay literal text here and match only
                    // themselves.
                    var pattern = Regex.Replace(Regex.Escape(routes[i].Path.TrimEnd('/')), @"\\\{(\w+)}", "(?<$1>[^/]+)");
                    _routes.Add((type, i, routes[i].Method, new Regex("^" + pattern + "/?$", RegexOptions.IgnoreCase)));
                }
            }
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }
                    Task.Run(() => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            Response response;
            try
            {
                response = Dispatch(context.Request);
            }
            catch (Exception ex)
            {
                response = FormatterExtensions.AsBody(Encoding.UTF8.GetBytes(ex.ToString()), "text/plain; charset=utf-8", HttpStatusCode.InternalServerError);
            }
            var body = new MemoryStream();
            response.Contents(body);
            var bytes = body.ToArray();
            context.Response.StatusCode = (int)response.StatusCode;
            if (response.ReasonPhrase != null)
            {
                context.Response.StatusDescription = response.ReasonPhrase;
            }
            context.Response.ContentType = response.ContentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private Response Dispatch(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            if (path == "/favicon.ico" && _bootstrapper.FavIcon is byte[] favIcon)
            {
                return FormatterExtensions.AsBody(favIcon, "image/x-icon", HttpStatusCode.OK);
            }
            foreach (var (requestedPath, contentPath, allowedExtensions) in _conventions.StaticContentsConventions.Directories)
            {
                if (!path.StartsWith(requestedPath + "/", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var file = Path.Combine(Root, contentPath, Uri.UnescapeDataString(path.Substring(requestedPath.Length + 1)));
                if (File.Exists(file) && (allowedExtensions.Length == 0 || allowedExtensions.Contains(Path.GetExtension(file).TrimStart('.'), StringComparer.OrdinalIgnoreCase)))
                {
                    return FormatterExtensions.AsBody(File.ReadAllBytes(file), MimeMapping.GetMimeMapping(file), HttpStatusCode.OK);
                }
            }

            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            // The first matching route in registration order wins, unlike Nancy, which scores
            // matching routes and takes the most specific one.
            foreach (var route in _routes.Where(r => r.Method == request.HttpMethod))
            {
                var match = route.Path.Match(path);
                if (!match.Success)
                {
                    continue;
                }
                var parameters = new DynamicDictionary();
                foreach (var name in route.Path.GetGroupNames().Skip(1))
                {
                    parameters.Add(name, Uri.UnescapeDataString(match.Groups[name].Value));
                }
                var module = (NancyModule)Activator.CreateInstance(route.Module);
                module.Request = new Request { Body = body, ContentType = request.ContentType, UserHostAddress = request.RemoteEndPoint.Address.ToString() };
                foreach (var before in module.Before.Items)
                {
                    var answer = before(new NancyContext());
                    if (answer != null)
                    {
                        return answer;
                    }
                }
                object result = module.Routes[route.Index].Action(parameters, CancellationToken.None).GetAwaiter().GetResult();
                return result is Negotiator view ? Render(view) : (Response)result;
            }
            // An empty 404 with no content type, unlike Nancy, which renders an HTML error page
            // for it.
            return new Response { StatusCode = HttpStatusCode.NotFound };
        }

        /// <summary>
        /// Puts each @Model.A.B of the view from its model, empty where the model has no such value.
        /// </summary>
        private static Response Render(Negotiator view)
        {
            // Only @Model paths are replaced and only views/{name}.sshtml is looked up; unlike
            // Nancy's SuperSimpleViewEngine, @Each, @If, @Partial and @Master stay as text.
            var template = File.ReadAllText(Path.Combine(Root, "views", view.ViewName + ".sshtml"));
            var html = Regex.Replace(template, @"@Model((?:\.\w+)+)", match => WebUtility.HtmlEncode(Convert.ToString(
                match.Groups[1].Value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Aggregate(view.Model, Member))));
            return FormatterExtensions.AsBody(Encoding.UTF8.GetBytes(html), "text/html; charset=utf-8", HttpStatusCode.OK);
        }

        private static object Member(object model, string name)
        {
            if (model is IDictionary<string, object> values)
            {
                return values.TryGetValue(name, out var value) ? value : null;
            }
            return model?.GetType().GetProperty(name)?.GetValue(model);
        }
    }
}
