/*
 * Signals an invalid ApplicationId; Message joins the fixed text with the given service name, for
 * example ending in ": 'orders'".
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class InvalidApplicationIdException : BaseException
    {
        public InvalidApplicationIdException(string serviceName)
        {
            _message = "ApplicationId geçersiz";
            _serviceName = serviceName;
        }
    }
}
