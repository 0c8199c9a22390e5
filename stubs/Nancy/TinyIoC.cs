// Stand-in for Nancy's TinyIoC container, which no package registry here serves: registrations
// of an implementation for a type, one shared instance or a new one on each resolve.
using System;
using System.Collections.Concurrent;

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
        private readonly ConcurrentDictionary<Type, RegisterOptions> _registrations = new ConcurrentDictionary<Type, RegisterOptions>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public RegisterOptions Register<TInterface, TImplementation>() where TImplementation : TInterface
        {
            return _registrations[typeof(TInterface)] = new RegisterOptions(typeof(TImplementation));
        }

        public bool CanResolve(Type resolveType)
        {
            return _registrations.ContainsKey(resolveType);
        }

        public bool TryResolve(Type resolveType, out object resolved)
        {
            resolved = CanResolve(resolveType) ? Resolve(resolveType) : null;
            return resolved != null;
        }

        /// <summary>
        /// Unlike TinyIoC, which builds unregistered concrete types and fills constructor
        /// parameters from the container, this throws for any unregistered type and needs
        /// parameterless constructors.
        /// </summary>
        public object Resolve(Type resolveType)
        {
            return _registrations[resolveType].Instance();
        }

        public sealed class RegisterOptions
        {
            private readonly Type _implementation;
            private bool _multiInstance;
            private object _instance;

            internal RegisterOptions(Type implementation)
            {
                _implementation = implementation;
            }

            public RegisterOptions AsMultiInstance()
            {
                _multiInstance = true;
                return this;
            }

            internal object Instance()
            {
                return _multiInstance ? Activator.CreateInstance(_implementation) : _instance ?? (_instance = Activator.CreateInstance(_implementation));
            }
        }
    }
}
