/*
 * Pairs a TransData with an untyped Response slot. The constructors start the counter at 1 unless
 * a request id is given, and they create a new session Guid when no session is passed. ToString
 * joins the session and the request with a hyphen.
 */
using Jalreren.Core.Service.Abstract;
using Jalreren.Core.Service.Abstract.Communication;
using System;

namespace Jalreren.Core.Service.Communication
{
    public class Transaction : ITransaction
    {
        const long MaxId = 1000000;

        public ITransData TransData { get; set; } = new TransData();

        public Transaction()
        { 
            TransData.SessionId = Guid.NewGuid();
            TransData.RequestId = 1;
        }

        public Transaction(Guid sessionId)
        {
            TransData.SessionId = sessionId;
            TransData.RequestId = 1;
        }

        public Transaction(Guid sessionId , long requestId)
        {
            TransData.SessionId = sessionId;
            TransData.RequestId = requestId;
        }

        public object Response { get; set; }

        public override string ToString()
        {
            // For example, session G with request 3 gives "G-3". A null SessionId leaves the text
            // before the hyphen empty.
            return string.Format("{0}-{1}", TransData.SessionId, TransData.RequestId);
        }
    }
}
