/*
 * Base for Nancy modules. Each module gets an empty dynamic Model that can take members at
 * runtime. Either constructor appends a before-request hook that returns null, and Nancy lets the
 * request go on to its route when that hook returns null.
 */
using Nancy;
using Nancy.Extensions;
using System.Dynamic;

namespace Jalreren.Core.Service.Api
{
    /// <summary>
    /// Base Module class
    /// </summary>
    public class BaseModule : NancyModule
    {
        protected dynamic Model = new ExpandoObject();

        /// <summary>
        /// Ctors
        /// </summary>
        public BaseModule()
        {
            this.SetupModelDefaults();
        }

        /// <summary>
        /// Ctors
        /// </summary>
        /// <param name="modulePath"></param>
        public BaseModule(string modulePath) : base(modulePath)
        {
            this.SetupModelDefaults();
        }

        /// <summary>
        /// Virtual, so a subclass can replace the default hook. Both constructors call it, so an
        /// override runs during base construction, before the subclass's own constructor body.
        /// </summary>
        public virtual void SetupModelDefaults()
        {
            this.Before.AddItemToEndOfPipeline(
                            ctx =>
                            {
                                return null;
                            });
        }


    }
}
