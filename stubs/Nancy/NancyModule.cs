// Stand-in for the Nancy web framework, which no package registry here serves: the module,
// its routes, request and view members that this back end calls. NancyHost.cs serves them.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nancy.Responses.Negotiation;

namespace Nancy
{
    public class NancyModule
    {
        internal readonly List<(string Method, string Path, Func<dynamic, CancellationToken, Task<dynamic>> Action)> Routes =
            new List<(string, string, Func<dynamic, CancellationToken, Task<dynamic>>)>();

        public NancyModule() : this("")
        {
        }

        public NancyModule(string modulePath)
        {
            // Only GET and POST routes can be declared, while Nancy's module also has Put, Delete,
            // Patch, Options and Head.
            Get = new RouteBuilder("GET", modulePath, Routes);
            Post = new RouteBuilder("POST", modulePath, Routes);
        }

        public RouteBuilder Get { get; }

        public RouteBuilder Post { get; }

        public Request Request { get; internal set; }

        public IResponseFormatter Response { get; } = new ResponseFormatter();

        public ViewRenderer View { get; } = new ViewRenderer();

        public BeforePipeline Before { get; } = new BeforePipeline();
    }

    public class RouteBuilder
    {
        private readonly string _method;
        private readonly string _modulePath;
        private readonly List<(string, string, Func<dynamic, CancellationToken, Task<dynamic>>)> _routes;

        internal RouteBuilder(string method, string modulePath, List<(string, string, Func<dynamic, CancellationToken, Task<dynamic>>)> routes)
        {
            _method = method;
            _modulePath = modulePath;
            _routes = routes;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { this[path, true] = (parameters, ct) => Task.FromResult((object)value((object)parameters)); }
        }

        public Func<dynamic, CancellationToken, Task<dynamic>> this[string path, bool runAsync]
        {
            set { _routes.Add((_method, _modulePath + path, value)); }
        }
    }

    public class Request
    {
        public Stream Body { get; internal set; }

        public string UserHostAddress { get; internal set; }

        internal string ContentType { get; set; }
    }

    /// <summary>
    /// Before hooks get this empty object, unlike Nancy, whose context carries the request, the
    /// response and the route parameters.
    /// </summary>
    public class NancyContext
    {
    }

    public class BeforePipeline
    {
        internal readonly List<Func<NancyContext, Response>> Items = new List<Func<NancyContext, Response>>();

        /// <summary>
        /// Only appends, while Nancy's pipeline also has AddItemToStartOfPipeline and the +=
        /// operator.
        /// </summary>
        public void AddItemToEndOfPipeline(Func<NancyContext, Response> item)
        {
            Items.Add(item);
        }
    }

    public class ViewRenderer
    {
        public Negotiator this[string viewName] => new Negotiator { ViewName = viewName };

        public Negotiator this[string viewName, object model] => new Negotiator { ViewName = viewName, Model = model };
    }

    /// <summary>
    /// Route parameters and values that a route stores; a name that is not there reads as null.
    /// </summary>
    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string name, string value)
        {
            _values[name] = new DynamicDictionaryValue { Value = value };
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            _values.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _values[binder.Name] = value;
            return true;
        }
    }

    /// <summary>
    /// Unlike Nancy's, this value has no HasValue and no implicit conversions to int, bool, Guid
    /// and the like; only Value and its string form.
    /// </summary>
    public class DynamicDictionaryValue
    {
        public object Value { get; internal set; }

        public override string ToString() => Value?.ToString();
    }
}

namespace Nancy.Responses.Negotiation
{
    /// <summary>
    /// A view to render: views/{ViewName}.sshtml with Model.
    /// </summary>
    public class Negotiator
    {
        internal string ViewName { get; set; }

        internal object Model { get; set; }
    }
}

namespace Nancy.Extensions
{
    public static class RequestExtensions
    {
        /// <summary>
        /// Whether the request came from this machine's loopback address.
        /// </summary>
        public static bool IsLocal(this Request request)
        {
            return System.Net.IPAddress.TryParse(request.UserHostAddress, out var address) && System.Net.IPAddress.IsLoopback(address);
        }
    }

    public static class RequestStreamExtensions
    {
        /// <summary>
        /// The whole body, however often it is read.
        /// </summary>
        public static string AsString(this Stream stream)
        {
            stream.Position = 0;
            var text = new StreamReader(stream).ReadToEnd();
            stream.Position = 0;
            return text;
        }
    }
}
