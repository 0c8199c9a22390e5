/*
 * Lifecycle states that a context sets as its proxy starts, stops and shuts down.
 */
namespace Jalreren.Core.Service.Context
{
    public enum ServiceStatus
    {
        Starting = 0,

        Started = 1,

        Stopping = 2,

        Stopped = 3,

        ShuttingDown = 4
    }
}
