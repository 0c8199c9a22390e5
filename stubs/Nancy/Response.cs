// Stand-in for the Nancy web framework, which no package registry here serves: responses,
// their formatting as JSON or text, JSON settings and model binding.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Nancy.Extensions;
using Nancy.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Nancy
{
    /// <summary>
    /// Only four codes are named here, unlike Nancy's enum, which names every standard HTTP status.
    /// </summary>
    public enum HttpStatusCode
    {
        OK = 200,
        Forbidden = 403,
        NotFound = 404,
        InternalServerError = 500
    }

    public class Response
    {
        public string ContentType { get; set; }

        public Action<Stream> Contents { get; set; } = stream => { };

        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

        public string ReasonPhrase { get; set; }
    }

    public interface IResponseFormatter
    {
    }

    internal class ResponseFormatter : IResponseFormatter
    {
    }

    public static class FormatterExtensions
    {
        /// <summary>
        /// Property names as written when JsonSettings.RetainCasing is set, camelCase otherwise.
        /// </summary>
        public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            var settings = new JsonSerializerSettings();
            if (!JsonSettings.RetainCasing)
            {
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            }
            var json = JsonConvert.SerializeObject(model, settings);
            if (json.Length > JsonSettings.MaxJsonLength)
            {
                throw new InvalidOperationException($"JSON of {json.Length} characters exceeds MaxJsonLength {JsonSettings.MaxJsonLength}");
            }
            return AsBody(Encoding.UTF8.GetBytes(json), "application/json; charset=utf-8", statusCode);
        }

        public static Response AsText(this IResponseFormatter formatter, string text)
        {
            return AsBody(Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8", HttpStatusCode.OK);
        }

        public static Response WithStatusCode(this Response response, HttpStatusCode statusCode)
        {
            response.StatusCode = statusCode;
            return response;
        }

        internal static Response AsBody(byte[] body, string contentType, HttpStatusCode statusCode)
        {
            return new Response { ContentType = contentType, StatusCode = statusCode, Contents = stream => stream.Write(body, 0, body.Length) };
        }
    }
}

namespace Nancy.Json
{
    public static class JsonSettings
    {
        public static int MaxJsonLength { get; set; } = 2097152;

        public static bool RetainCasing { get; set; }
    }
}

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        /// <summary>
        /// Fills a T from a JSON body, or else from the form fields, matching names without case.
        /// </summary>
        public static T Bind<T>(this NancyModule module)
        {
            // Reads only the body, unlike Nancy's binder, which also takes values from the query
            // string and route parameters.
            var body = module.Request.Body.AsString();
            if (module.Request.ContentType?.Contains("json") == true)
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            var form = HttpUtility.ParseQueryString(body);
            return JObject.FromObject(form.AllKeys.Where(key => key != null).ToDictionary(key => key, key => form[key])).ToObject<T>();
        }
    }
}
