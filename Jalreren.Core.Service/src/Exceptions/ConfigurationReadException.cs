/*
 * Signals that the service configuration could not be read; Message shows the fixed text followed
 * by the service name in quotes.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class ConfigurationReadException : BaseException
    {
        public ConfigurationReadException(string serviceName)
        {
            _message = "Servis konfigürasyonu okunamadı";
            _serviceName = serviceName;
        }
    }
}
