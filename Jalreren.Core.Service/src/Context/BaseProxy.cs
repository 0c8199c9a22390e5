/*
 * Base for proxies that the context and Topshelf drive: subclasses supply Start, Stop and
 * Shutdown. Each construction sets Nancy's global JSON settings to the largest length and to keep
 * property casing.
 */
using System;
using log4net;
using Nancy.Json;
using Jalreren.Core.Service.Abstract.Context;

namespace Jalreren.Core.Service.Context
{
    public abstract class BaseProxy : IServiceProxy
    {
        private static readonly ILog _log = LogManager.GetLogger("BaseProxy");

        public abstract void Start();

        public abstract void Stop();

        public abstract void Shutdown();

        public BaseProxy()
        {
            // Extend json serializer capacity
            JsonSettings.MaxJsonLength = Int32.MaxValue;
            JsonSettings.RetainCasing = true;
        }
    }
}
