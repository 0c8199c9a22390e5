/*
 * Signals that no configuration exists for the named service; Message ends with that name in
 * quotes.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class ServiceNotFoundException : BaseException
    {
        public ServiceNotFoundException(string serviceName)
        {
            _message = "Servis konfigürasyonu bulunamadı";
            _serviceName = serviceName;
        }
    }
}
