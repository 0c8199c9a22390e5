/*
 * Pairs a request's ITransData with an untyped response object.
 */
using Jalreren.Core.Service.Abstract.Communication;

namespace Jalreren.Core.Service.Abstract
{
    public interface ITransaction
    {
        ITransData TransData { get; set; }

        object Response { get; set; }
    }
}
