using System;
using Jalreren.Core.Exceptions;

namespace Jalreren.Core.Service.Exceptions
{
    /// <summary>
    /// Wraps any other exception: the fixed text goes in Message, and the wrapped exception
    /// supplies StackTrace.
    /// </summary>
    public class UnexpectedErrorException : BaseException
    {
        public UnexpectedErrorException(Exception innerEx)
        {
            _message = "Beklenmedik hata oluştu";
            // No service name is set, so Message always ends with ": ''".
            InnerEx = innerEx;
        }
    }
}
