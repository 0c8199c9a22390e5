/*
 * Exposes two HTTP routes under /api/v1/service that forward calls to the OpenVidu server set in
 * ServiceContext. Both routes share one Basic Authorization header, built once in the constructor
 * from the service credentials. Each route runs its outbound BaseContext.Post inside
 * Task.Factory.StartNew and returns the typed reply as JSON with status 200. GET /session creates
 * a session, and POST /token/{sessionId} requests a publisher token that carries the caller's
 * request body. On either route, any exception becomes an empty JSON body with status 500 and the
 * exception message as reason phrase.
 */
using Nancy;
using Nancy.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Jalreren.Budgie.Service.Context;
using Jalreren.Budgie.Service.Models;
using Jalreren.Core.Service.Api;
using Jalreren.Core.Service.Context;

namespace Jalreren.Budgie.Service.Api
{
    public class OpenViduApi : BaseModule
    {
        public OpenViduApi() : base("/api/v1/service")
        {
            // Basic scheme value: "user:password" as ASCII bytes, then Base64, so credentials "a"
            // and "b" give "Basic YTpi".
            var header = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(ServiceContext.UserName + ":" + ServiceContext.Password));
            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Authorization", header)
            };
            // The true flag registers an async route. ctx is passed as the task state, but the
            // lambda reads it through the closure instead.
            Get["/session", true] = async (ctx, ct) => await Task.Factory.StartNew(new Func<object, Response>(state =>
            {
                try
                {
                    // The session is requested with routed media and recording always on, and the
                    // two layout fields are sent as empty strings.
                    return this.Response
                        .AsJson(
                        BaseContext.Post<OpenViduSessionResponse>(
                            ServiceContext.OpenViduServerUrl,
                            "/api/sessions",
                            new StringContent(
                                        JsonConvert.SerializeObject(
                                            new
                                            {
                                                mediaMode = "ROUTED",
                                                recordingMode = "ALWAYS",
                                                defaultOutputMode = "BEST_FIT",
                                                defaultRecordingLayout = "",
                                                defaultCustomLayout = ""
                                            }),
                                        Encoding.UTF8, "application/json"),
                            headers
                            ), HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    // AsJson sets 200 first, and WithStatusCode then replaces it with 500.
                    var response = this.Response
                        .AsJson(new { }, HttpStatusCode.OK)
                        .WithStatusCode(HttpStatusCode.InternalServerError);
                    response.ReasonPhrase = ex.Message;
                    return response;
                }
            }), ctx);

            Post["/token/{sessionId}", true] = async (ctx, ct) =>
            {
                // The raw body is read before the task starts and kept on ctx, so the task uses
                // this saved string rather than reading the stream itself.
                ctx.UserData = this.Request.Body.AsString();
                return await Task.Factory.StartNew(new Func<object, Response>(state =>
                {
                    try
                    {
                        // The session comes from the route segment, and data is the saved body as
                        // UTF-8 bytes in Base64, so body "hi" is sent as "aGk=".
                        return this.Response
                            .AsJson(
                            BaseContext.Post<OpenViduTokenResponse>(
                                ServiceContext.OpenViduServerUrl,
                                "/api/tokens",
                                new StringContent(
                                            JsonConvert.SerializeObject(
                                                new
                                                {
                                                    session = ctx.sessionId.Value,
                                                    role = "PUBLISHER",
                                                    data = Convert.ToBase64String(Encoding.UTF8.GetBytes(ctx.UserData))
                                                }),
                                            Encoding.UTF8, "application/json"),
                                headers
                                ), HttpStatusCode.OK);
                    }
                    catch (Exception ex)
                    {
                        var response = this.Response
                            .AsJson(new { }, HttpStatusCode.OK)
                            .WithStatusCode(HttpStatusCode.InternalServerError);
                        // Same error shape as the session route: empty JSON, status 500, and the
                        // message as reason phrase.
                        response.ReasonPhrase = ex.Message;
                        return response;
                    }
                }), ctx);
            };
        }
    }
}
