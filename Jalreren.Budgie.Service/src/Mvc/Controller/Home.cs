/*
 * Serves the login page under /home and joins a user to an OpenVidu video session. The login post
 * and the demo join route both fill Model.UserData and call JoinChat. JoinChat creates a session
 * when none is given, requests a publisher token for it, and stores the session id and token on
 * Model for the chat view. Any failure renders the login view with an error message instead.
 */
using Nancy;
using Jalreren.Core.Service.Api;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nancy.ModelBinding;
using Nancy.Responses.Negotiation;
using Jalreren.Core.Service.Context;
using System.Text;
using Jalreren.Budgie.Service.Models;
using Jalreren.Budgie.Service.Context;
using Newtonsoft.Json;
using Jalreren.Budgie.Service.Properties;
using System.Net.Http;

namespace Jalreren.Budgie.Service.Mvc.Controller
{
    public class Home : BaseModule
    {
        public Home() : base("/home")
        {
            Get["/", true] = async (ctx, ct) =>
            {
                return await Task.Factory.StartNew(() => View["login"]);
            };

            Get["/join", true] = async (ctx, ct) =>
            {
                return await Task.Factory.StartNew(() =>
                {
                    // Fixed demo user; passing the session id "demo" means no new session is
                    // created.
                    Model.UserData = new UserData() { UserName = "user2", Tckn = "555", TelNo = "553" };
                    return JoinChat("demo", "user2");
                });
            };

            Post["/login", true] = async (ctx, ct) =>
            {
                return await Task.Factory.StartNew<object>(() =>
                {
                    Model.UserData = this.Bind<UserData>();

                    // A null session id makes JoinChat create a new session before requesting the
                    // token.
                    return JoinChat(null, Model.UserData.UserName);
                });
            };
        }

        private Negotiator JoinChat(string sessionId, string userDataStr)
        {
            try
            {
                // Basic auth takes its credentials from Settings.Default, while the server URL
                // comes from ServiceContext.
                string plainCredentials = Settings.Default.UserName + ":" + Settings.Default.Password;
                string encodedCredentials = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(plainCredentials));

                var headersToSend = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Authorization", encodedCredentials) };

                try
                {
                    if (string.IsNullOrEmpty(sessionId))
                    {
                        var openViduCreateSessionResult = BaseContext.Post<OpenViduSessionResponse>(ServiceContext.OpenViduServerUrl, "/api/sessions", new StringContent(JsonConvert.SerializeObject(new { mediaMode = "ROUTED", recordingMode = "ALWAYS", defaultRecordingLayout = "BEST_FIT", defaultCustomLayout = "", customSessionId = "demo" }), Encoding.UTF8, "application/json"), headersToSend);
                        sessionId = openViduCreateSessionResult.Id;
                    }
                }
                catch (Exception)
                {
                    // If session creation fails, the code falls back to the fixed id "demo", the
                    // same id the create request asks for, and still tries to get a token.
                    sessionId = "demo";
                }

                Model.SessionId = sessionId;

                Console.WriteLine("Session created with id: " + sessionId);
                var token = BaseContext.Post<OpenViduTokenResponse>(ServiceContext.OpenViduServerUrl, "/api/tokens", new StringContent(JsonConvert.SerializeObject(new { session = sessionId, role = "PUBLISHER", data = userDataStr }), Encoding.UTF8, "application/json"), headersToSend);
                Model.TokenId = token.Token;
            }
            catch (Exception ex)
            {
                // Any failure, including in the token request, ends here and re-renders login with
                // Model.Error set.
                Model.Error = "Sunucu bağlantısı sağlanamadı. " + ex.Message;
                return View["login", (object)Model];
            }

            return View["chat", (object)Model];
        }
    }
}
