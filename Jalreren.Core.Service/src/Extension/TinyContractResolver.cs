using System;
using Newtonsoft.Json.Serialization;
using Nancy.TinyIoc;

namespace Jalreren.Core.Service.Extension
{
    /// <summary>
    /// Lets Json.NET deserialize into types registered in the TinyIoC container, including
    /// interfaces.
    /// </summary>
    public class TinyContractResolver : DefaultContractResolver
    {
        private readonly TinyIoCContainer _container;

        public TinyContractResolver(TinyIoCContainer container)
        {
            _container = container;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            // check whether TinyIOC can resolve the concrete from the interface
            if (_container.CanResolve(objectType))
            {
                // Builds the contract from the concrete type, so members of the implementation are
                // mapped rather than only those of the interface.
                var contract = ResolveContract(objectType);

                // set the default creator to use TinyIOC to get new instances
                contract.DefaultCreator = () => _container.Resolve(objectType);

                return contract;
            }

            return base.CreateObjectContract(objectType);
        }

        /// <summary>
        /// Resolves one instance only to learn its runtime type. A new instance is then created for
        /// each deserialized object.
        /// </summary>
        private JsonObjectContract ResolveContract(Type objectType)
        {
            // try to resolve the concrete type
            object instance;
            if(_container.TryResolve(objectType, out instance))
            {
                // resolve the concrete contract now
                var realType = instance.GetType();
                if(realType != null)
                {
                    return base.CreateObjectContract(realType);
                }
            }
            // Uses the requested type itself when resolution fails.
            return base.CreateObjectContract(objectType);
        }
    }
}
