/*
 * Signals that JSON could not be deserialized into the object resolved from an interface; Message
 * adds the quoted service name.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class IocResolveException: BaseException
    {
        public IocResolveException(string serviceName)
        {
            _message = "Unable to deserialize json data to instance of an object resolved from interface";
            _serviceName = serviceName;
        }
    }
}
