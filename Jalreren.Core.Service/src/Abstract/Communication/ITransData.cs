/*
 * Carries an optional session Guid and a long request id.
 */
using System;

namespace Jalreren.Core.Service.Abstract.Communication
{
    public interface ITransData
    {
        Guid? SessionId { get; set; }

        long RequestId { get; set; }

        ITransData IncRequestId();
    }
}
