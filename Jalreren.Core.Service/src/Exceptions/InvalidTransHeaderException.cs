/*
 * Signals a service response without transaction header data, formatted with the service name as
 * in BaseException.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class InvalidTransHeaderException : BaseException
    {
        /// <summary>
        /// Leaves both the text and the name null, so Message comes out as just ": ''".
        /// </summary>
        public InvalidTransHeaderException()
        {
        }

        public InvalidTransHeaderException(string serviceName)
        {
            _message = "Servisten dönen response transaction header bilgilerini içermiyor";
            _serviceName = serviceName;
        }
    }
}
