/*
 * Signals a missing IoC container; the message tells the caller that ServiceContext.Start must be
 * given an IContainer object, and it is followed by the quoted service name.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class IOCContainerIsNotSpecified : BaseException
    {
        public IOCContainerIsNotSpecified(string serviceName)
        {
            _message = "IOC container bulunamadı. ServiceContext.Start metodu IContainer tipinde bir nesne ile çağırılmalıdır.";
            _serviceName = serviceName;
        }
    }
}
