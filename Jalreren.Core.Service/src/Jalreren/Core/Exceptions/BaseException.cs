/*
 * Base for the service exceptions: subclasses set a message and a service name, Message joins
 * them, StackTrace comes from InnerEx, and Detail copies an object's properties into Data.
 */
using System;

namespace Jalreren.Core.Exceptions
{
    public class BaseException : Exception
    {
        protected string _serviceName { get; set; }

        protected string _message { get; set; }

        public Exception InnerEx { get; set; }

        public override string Message
        {
            // For example, "X" with service "orders" gives "X: 'orders'"; null parts become empty.
            get => _message + ": '" + _serviceName + "'";
        }

        public override string StackTrace
        {
            // Null when no InnerEx is set, so exceptions without one show no stack trace.
            get => InnerEx?.StackTrace;
        }

        public object Detail
        {
            set
            {
                // Each public property is added to Data under its own name, so new { Id = 5 } adds
                // "Id" with 5; a null value throws at GetType.
                foreach (var prop in value.GetType().GetProperties())
                {
                    Data.Add(prop.Name, prop.GetValue(value, null));
                }
            }
        }
    }
}
