/*
 * Configures a Nancy host by lazily loading a favicon from beside the entry assembly, mapping
 * three URL prefixes to static folders under mvc, and registering configuration model types in the
 * shared container. RegisterTypes reaches that container through BaseContext.Container as dynamic,
 * so its Register calls are bound only at run time. Initialize does nothing here, and both it and
 * RegisterTypes can be overridden.
 */
using log4net;
using Nancy;
using Nancy.Conventions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jalreren.Core.Configuration.Abstract.Application;
using Jalreren.Core.Configuration.Abstract.Config;
using Jalreren.Core.Configuration.Abstract.DataAccess;
using Jalreren.Core.Configuration.Abstract.Environment;
using Jalreren.Core.Configuration.Model.Application;
using Jalreren.Core.Configuration.Model.DataAccess;
using Jalreren.Core.Configuration.Model.Environment;
using Jalreren.Core.Service.Abstract.Context;

namespace Jalreren.Core.Service.Context
{
    public class BaseBootstrapper : DefaultNancyBootstrapper, IBootstapper
    {
        protected readonly ILog _log = LogManager.GetLogger("BaseBootstrapper");
        /// <summary>
        /// Cached icon bytes; this stays null until a read finds the file.
        /// </summary>
        protected byte[] _favicon { get; set; } = null;

        protected override byte[] FavIcon
        {
            get
            {
                // If favicon.ico is missing, _favicon stays null, so every later read checks the
                // disk again and returns null.
                if (_favicon == null)
                {
                    var faviconPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "favicon.ico");
                    if (File.Exists(faviconPath))
                    {
                        _favicon = File.ReadAllBytes(faviconPath);
                    }
                }

                return _favicon;
            }
        }

        protected override void ConfigureConventions(NancyConventions nancyConventions)
        {
            base.ConfigureConventions(nancyConventions);
            // Each call maps a request path prefix to a folder under mvc.
            nancyConventions.StaticContentsConventions.AddDirectory("/view", @"mvc/view", new string[] { });
            nancyConventions.StaticContentsConventions.AddDirectory("/content/custom", @"mvc/content/custom", new string[] { });
            nancyConventions.StaticContentsConventions.AddDirectory("/content/vendor", @"mvc/content/vendor", new string[] { });
        }

        public virtual void RegisterTypes()
        {
            _log.Info("RegisterTypes: Registering application types to ioc");

            // Because the container is dynamic, a Register call that does not match the
            // container's API fails only when this method runs.
            dynamic container = BaseContext.Container;

            // AsMultiInstance makes each resolve build a new object rather than sharing one
            // instance.
            container.Register<IConfiguration, Jalreren.Core.Configuration.Model.Configuration>().AsMultiInstance();

            container.Register<IApplicationType, ApplicationType>().AsMultiInstance();
            // Each collection interface is mapped to a List of the concrete model type, so
            // resolving the collection constructs a fresh list.
            container.Register<IEnumerable<IApplicationType>, List<ApplicationType>>().AsMultiInstance();

            container.Register<IApplication, Jalreren.Core.Configuration.Model.Application.Application>().AsMultiInstance();
            container.Register<IEnumerable<IApplication>, List<Jalreren.Core.Configuration.Model.Application.Application>>().AsMultiInstance();

            container.Register<IDataAccess, DataAccess>().AsMultiInstance();
            container.Register<IEnumerable<IDataAccess>, List<DataAccess>>().AsMultiInstance();

            container.Register<IDataAccessType, DataAccessType>().AsMultiInstance();
            container.Register<IEnumerable<IDataAccessType>, List<DataAccessType>>().AsMultiInstance();

            container.Register<IDataProviderType, DataProviderType>().AsMultiInstance();
            container.Register<IEnumerable<IDataProviderType>, List<DataProviderType>>().AsMultiInstance();

            container.Register<IEnvironment, Jalreren.Core.Configuration.Model.Environment.Environment>().AsMultiInstance();

            // This mapping applies to every IEnumerable<string> the container resolves.
            container.Register<IEnumerable<string>, List<string>>().AsMultiInstance();
        }

        public virtual void Initialize()
        {
        }
    }
}
