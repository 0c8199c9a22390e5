/*
 * Signals an invalid service URL; Message ends with the service name in quotes.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class InvalidServiceUri : BaseException
    {
        public InvalidServiceUri(string serviceName)
        {
            _message = "Servis url'i geçersiz";
            _serviceName = serviceName;
        }
    }
}
