/*
 * Configures the service host on top of the shared base bootstrapper. After base initialization it
 * loads the OpenVidu settings into ServiceContext. It also serves the scripts folder as static
 * content and registers option objects in the container before the base registrations run.
 */
using Nancy.Conventions;
using Jalreren.Core.Configuration.Abstract.Application;
using Jalreren.Core.Configuration.Model.Application;
using Jalreren.Core.Service.Context;

namespace Jalreren.Budgie.Service.Context
{
    public class ServiceBootstrapper : BaseBootstrapper
    {
        public override void Initialize()
        {
            base.Initialize();
            ServiceContext.LoadOptions();
        }

        protected override void ConfigureConventions(NancyConventions nancyConventions)
        {
            base.ConfigureConventions(nancyConventions);
            // Requests under the /scripts path are served as files from the scripts directory.
            nancyConventions.StaticContentsConventions.AddDirectory("/scripts", "scripts");
        }

        public override void RegisterTypes()
        {
            _log.Info("ConfigureApplicationContainer: Registering application types to ioc");

            //on IOC container options should registerd as a multi instance object
            BaseContext.Container.Register<IOption, Option>().AsMultiInstance();

            base.RegisterTypes();
        }
    }
}
