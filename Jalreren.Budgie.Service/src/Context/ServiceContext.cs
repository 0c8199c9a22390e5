/*
 * Holds process-wide OpenVidu settings read from the application's option list. GetOption copies
 * Application.Options into a static list on first use, then looks options up by section and name.
 * LoadOptions fills the three static settings from the "OpenVidu" section, and any missing option
 * leaves its setting null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalreren.Core.Configuration.Abstract.Application;
using Jalreren.Core.Service.Context;
using Newtonsoft.Json;
using System.Net.Http;
using Jalreren.Budgie.Service.Properties;
using Jalreren.Budgie.Service.Models;

namespace Jalreren.Budgie.Service.Context
{
    public class ServiceContext : BaseContext
    {
        public enum RequestType
        {
            GET = 0,
            POST = 1,
            PUT = 2,
            DELETE = 3
        }
        /// <summary>
        /// Cached snapshot of Application.Options that is filled once and never reloaded, so
        /// options changed later are not seen here.
        /// </summary>
        private static IEnumerable<IOption> _options { get; set; }

        private static HttpClient _httpClient { get; set; } = new HttpClient();

        public ServiceContext(string configProviderBaseUrl, ServiceProxy proxy, ServiceBootstrapper bootstrapper) : base(configProviderBaseUrl, proxy, bootstrapper)
        {
        }

        //Application settings from options table
        public static string OpenViduServerUrl { get; set; }
        public static string UserName { get; set; }
        public static string Password { get; set; }

        public static IOption GetOption(string section, string optionName)
        {
            if (_options == null)
            {
                _options = Application.Options.ToList();
            }

            // Returns null when nothing matches; both section and name comparisons are ordinal and
            // case-sensitive.
            return _options.FirstOrDefault(o => o.Section.Equals(section) && o.Name.Equals(optionName));
        }

        public static void LoadOptions()
        {
            OpenViduServerUrl = GetOption("OpenVidu", "OpenViduServerUrl")?.AsString();
            UserName = GetOption("OpenVidu", "UserName")?.AsString();
            Password = GetOption("OpenVidu", "Password")?.AsString();
        }
    }
}
