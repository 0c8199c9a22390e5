/*
 * Registers service control routes under /api/v1/service. Ping and health answer any caller. Stop,
 * start and restart answer 403 unless the request is local; otherwise they drive the proxy through
 * BaseService.Context and reply with plain text naming the current AppDomain.
 */
using Nancy;
using System;
using System.Threading.Tasks;
using Jalreren.Core.Service.Communication;
using Jalreren.Core.Service.Extension;
using Nancy.Extensions;

namespace Jalreren.Core.Service.Api
{
    public class ServiceApi : BaseModule
    {
        public ServiceApi() : base("/api/v1/service")
        {
            Get["/ping"] = parameters => Response.AsText($"{AppDomain.CurrentDomain.FriendlyName} service is up and running...");

            // The true flag makes this route async. The route parameters are passed as state to
            // HealthResponse, which runs on a task from the default factory.
            Get["/health/{Id}", true] = async (ctx, ct) =>
            {
               return await Task.Factory.StartNew(new Func<object, Response>(HealthResponse), ctx);
                
            };

            Get["/stop"] = parameters =>
            {
                // A non-local caller gets a bare 403 before the context is touched, so the proxy
                // state cannot change from a remote call.
                if (!Request.IsLocal())
                {
                    return new Response { StatusCode = HttpStatusCode.Forbidden };
                }
                BaseService.Context.StopProxy();
                return Response.AsText($"{AppDomain.CurrentDomain.FriendlyName} service is stopped...");
            };

            Get["/start"] = parameters =>
            {
                if (!Request.IsLocal())
                {
                    return new Response { StatusCode = HttpStatusCode.Forbidden };
                }
                BaseService.Context.StartProxy();
                return Response.AsText($"{AppDomain.CurrentDomain.FriendlyName} service is started...");
            };

            Get["/restart"] = parameters =>
            {
                if (!Request.IsLocal())
                {
                    return new Response { StatusCode = HttpStatusCode.Forbidden };
                }
                // Restart is a stop followed by a start on the same context. If StopProxy throws,
                // StartProxy does not run.
                BaseService.Context.StopProxy();
                BaseService.Context.StartProxy();
                return Response.AsText($"{AppDomain.CurrentDomain.FriendlyName} service is restarted...");
            };
        }

        /// <summary>
        /// Ignores its argument, including the Id segment, and answers 200 with an empty string
        /// serialized as JSON.
        /// </summary>
        private Response HealthResponse(object parameters)
        {
            return Response.AsJson("", HttpStatusCode.OK);
        }
    }
}
