/*
 * Fulfils the base proxy contract with Start, Stop and Shutdown handlers that do nothing.
 */
using Jalreren.Core.Service.Context;

namespace Jalreren.Budgie.Service.Context
{
    public class ServiceProxy
        : BaseProxy
    {
        public override void Shutdown()
        {

        }

        public override void Start()
        {

        }

        public override void Stop()
        {

        }
    }
}
