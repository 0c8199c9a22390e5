// Stand-in for the configuration provider service, which is not part of this repository. On the
// seed's "Configuration Provider1" address it answers GET /application/{id} with the application of
// that Id from Configuration.Load() as JSON, 404 for any other request. Each argument
// Section:Name=Value replaces the value of that option of the seed.
using System;
using System.Linq;
using System.Net;
using System.Text;
using Jalreren.Core.Configuration.Model.Application;
using Newtonsoft.Json;

namespace ConfigProvider
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var configuration = new Jalreren.Core.Configuration.Model.Configuration();
            configuration.Load();
            var applications = configuration.ApplicationList.Cast<Application>().ToList();
            foreach (var parts in args.Select(arg => arg.Split(new[] { ':', '=' }, 3)))
            {
                foreach (var option in applications.Where(a => a.Options != null).SelectMany(a => a.Options).Cast<Option>()
                    .Where(o => o.Section == parts[0] && o.Name == parts[1]))
                {
                    option.Value = parts[2];
                }
            }

            var self = applications.First(a => a.Name == "Configuration Provider1");
            var listener = new HttpListener();
            listener.Prefixes.Add($"{self.Protocol}://{self.Url}:{self.Port}/");
            listener.Start();
            Console.WriteLine($"Configuration provider stand-in on {listener.Prefixes.First()}");
            while (true)
            {
                var context = listener.GetContext();
                var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                var application = context.Request.HttpMethod == "GET" && segments.Length == 2 && segments[0] == "application"
                    ? applications.FirstOrDefault(a => string.Equals(a.Id, segments[1], StringComparison.OrdinalIgnoreCase))
                    : null;
                var body = Encoding.UTF8.GetBytes(application == null ? "" : JsonConvert.SerializeObject(application));
                context.Response.StatusCode = application == null ? 404 : 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
