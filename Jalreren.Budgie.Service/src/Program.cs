using Jalreren.Budgie.Service.Context;
using Jalreren.Budgie.Service.Properties;
using Jalreren.Core.Service;

namespace Jalreren.Budgie.Service
{
    public class Program
    {
        /// <summary>
        /// Reads the service's configuration, hosts its modules and runs it until it is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            var context = BaseService.Start(new ServiceContext(Settings.Default.ConfigProviderUrl, new ServiceProxy(), new ServiceBootstrapper()));
            return (int)context.AsService();
        }
    }
}
