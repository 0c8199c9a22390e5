// Stand-in for Topshelf, which no package registry here serves. It runs the service in the
// console until Ctrl+C; installing it as a Windows service (name, display name, description,
// start mode, account, shutdown) is not done here.
using System;
using System.Threading;

namespace Topshelf
{
    /// <summary>
    /// Only two codes, while Topshelf's enum also names failures such as a service already
    /// installed or not installed.
    /// </summary>
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1
    }

    public class HostSettings
    {
        public string ServiceName { get; internal set; }

        public string DisplayName { get; internal set; }
    }

    public static class HostFactory
    {
        public static Host New(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            return new Host(configurator);
        }
    }

    public class HostConfigurator
    {
        internal readonly HostSettings Settings = new HostSettings();
        internal Func<HostSettings, Action> Run;
        internal Action<Exception> ExceptionCallback = ex => { };

        /// <summary>
        /// Run constructs the service and starts it, and gives back how to stop it.
        /// </summary>
        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            Run = settings =>
            {
                var instance = service.Construct(settings);
                service.Started(instance);
                return () => service.Stopped(instance);
            };
        }

        public void SetServiceName(string name) => Settings.ServiceName = name;

        public void SetDisplayName(string name) => Settings.DisplayName = name;

        public void SetDescription(string description)
        {
        }

        public void StartAutomatically()
        {
        }

        public void RunAsNetworkService()
        {
        }

        public void OnException(Action<Exception> callback) => ExceptionCallback = callback;
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<HostSettings, T> Construct;
        internal Action<T> Started = service => { };
        internal Action<T> Stopped = service => { };

        public void ConstructUsing(Func<HostSettings, T> factory) => Construct = factory;

        public void WhenStarted(Action<T> start) => Started = start;

        public void WhenStopped(Action<T> stop) => Stopped = stop;

        public void WhenShutdown(Action<T> shutdown)
        {
        }
    }

    public class Host
    {
        private readonly HostConfigurator _configurator;

        internal Host(HostConfigurator configurator)
        {
            _configurator = configurator;
        }

        /// <summary>
        /// Reads no command line, unlike Topshelf, whose Run handles verbs such as install,
        /// uninstall, start and stop.
        /// </summary>
        public TopshelfExitCode Run()
        {
            try
            {
                var stop = _configurator.Run(_configurator.Settings);
                var cancelled = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    cancelled.Set();
                };
                Console.WriteLine($"{_configurator.Settings.DisplayName} ({_configurator.Settings.ServiceName}) is running; press Ctrl+C to stop.");
                cancelled.Wait();
                stop();
                return TopshelfExitCode.Ok;
            }
            catch (Exception ex)
            {
                _configurator.ExceptionCallback(ex);
                return TopshelfExitCode.AbnormalExit;
            }
        }
    }
}
