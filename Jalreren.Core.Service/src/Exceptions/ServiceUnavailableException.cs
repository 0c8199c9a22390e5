/*
 * Signals that the service could not be reached; Message shows the fixed text and the quoted name.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class ServiceUnavailableException : BaseException
    {
        public ServiceUnavailableException(string serviceName)
        {
            _message = "Servise ulaşım sağlanamadı";
            _serviceName = serviceName;
        }
    }
}
