// Stand-in for the OpenVidu media server, which cannot be had here: its REST calls for sessions
// and tokens on http://localhost:4443/, for the user OPENVIDUAPP with the secret given as the
// first argument. Sessions live in memory; there is no media. Each token is printed with its
// connection data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OpenVidu
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("OPENVIDUAPP:" + args[0]));
            var sessions = new HashSet<string>();
            var listener = new HttpListener();
            // Plain HTTP here, while OpenVidu serves HTTPS on port 4443.
            listener.Prefixes.Add("http://localhost:4443/");
            listener.Start();
            Console.WriteLine("OpenVidu stand-in on http://localhost:4443/");
            while (true)
            {
                var context = listener.GetContext();
                var route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.TrimEnd('/');
                var status = 404;
                object answer = null;
                try
                {
                    var request = route.StartsWith("POST") ? JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()) : null;
                    if (context.Request.Headers["Authorization"] != authorization)
                    {
                        status = 401;
                    }
                    else if (route == "POST /api/sessions")
                    {
                        var id = (string)request["customSessionId"] ?? "ses_" + Guid.NewGuid().ToString("N");
                        status = sessions.Add(id) ? 200 : 409;
                        answer = new { id };
                    }
                    else if (route == "POST /api/tokens" && sessions.Contains((string)request["session"]))
                    {
                        // A bare random string, unlike OpenVidu's tokens, which are wss URLs
                        // carrying the session id and the token.
                        var token = "tok_" + Guid.NewGuid().ToString("N");
                        status = 200;
                        answer = new { id = token, token, session = request["session"], role = request["role"], data = request["data"] };
                        Console.WriteLine($"Token {token} for session {request["session"]} with data {request["data"]}");
                    }
                }
                catch (JsonReaderException)
                {
                    status = 400;
                }
                var body = Encoding.UTF8.GetBytes(status == 200 ? JsonConvert.SerializeObject(answer) : "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
