/*
 * Holds one shared BaseContext: Start stores the given context in the static Context property,
 * calls its Start, and returns that same object.
 */
using Jalreren.Core.Service.Context;

namespace Jalreren.Core.Service
{
    public static class BaseService
    {
        public static BaseContext Context { get; set; }

        public static BaseContext Start(BaseContext context)
        {
            Context = context;
            Context.Start();
            return Context;
        }
    }
}
