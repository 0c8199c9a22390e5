/*
 * Holds a nullable session id and a request counter. IncRequestId adds one to the counter in place
 * and returns the same instance, so calls can be chained.
 */
using System;
using Jalreren.Core.Service.Abstract.Communication;

namespace Jalreren.Core.Service.Communication
{
    public class TransData : ITransData
    {
        public Guid? SessionId { get; set; }

        public long RequestId { get; set; }

        public ITransData IncRequestId()
        {
            RequestId ++;
            return this;
        }
    }
}
