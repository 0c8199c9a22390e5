/*
 * Signals a failed database access; Message reads the fixed text, a colon, then the quoted service
 * name.
 */
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    public class DataAccessException : BaseException
    {
        public DataAccessException(string serviceName)
        {
            _message = "Veritabanı erişimi sağlanamadı";
            _serviceName = serviceName;
        }
    }
}
