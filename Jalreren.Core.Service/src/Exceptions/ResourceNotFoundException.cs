/*
 * Signals that a service resource could not be reached; Message ends with the service name in
 * quotes.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class ResourceNotFoundException : BaseException
    {
        public ResourceNotFoundException(string serviceName)
        {
            _message = "Servis kaynağına ulaşım sağlanamadı";
            _serviceName = serviceName;
        }
    }
}
