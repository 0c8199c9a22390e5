/*
 * Plain data model for an application entry: its endpoint, type, optional backup, data access,
 * dependent services and named options, with an option read either as text or cast to a type.
 */
using System.Collections.Generic;
using Jalreren.Core.Configuration.Abstract.Application;
using Jalreren.Core.Configuration.Abstract.DataAccess;
using Jalreren.Core.Configuration.Model.Core;

namespace Jalreren.Core.Configuration.Model.Application
{
	public class Application : Entity, IApplication
	{
		public string Url { get; set; }

		public string Port { get; set; }

		public string Protocol { get; set; }

		public IApplicationType Type { get; set; }

		public IApplication Backup { get; set; }

		public IDataAccess DataAccess { get; set; }

		public IEnumerable<IApplication> Services { get; set; }

		public string ApplicationName { get ; set ; }

		public string ApplicationDisplayName { get ; set ; }

		public string ApplicationDescription { get ; set ; }

		public IEnumerable<IOption> Options { get ; set ; }

		/// <summary>
		/// Disposes the backup and data access it points to, but only drops the Services reference,
		/// since those applications can be shared with other entries.
		/// </summary>
		public void Dispose()
		{
			Backup?.Dispose();
			DataAccess?.Dispose();
			Services = null;
		}
	}

	public class ApplicationType: Entity, IApplicationType
	{
		public StartupMode StartupMode { get ; set; }
	}

	public class Option : IOption
	{
		public string Section { get ; set ; }

		public string Name { get ; set ; }

		public object Value { get ; set ; }

		public string AsString()
		{
			return Value?.ToString();
		}

		/// <typeparam name="T"></typeparam>
		public T AsType<T>()
		{
			// A direct cast with no conversion: a boxed int read as long throws
			// InvalidCastException, and a null Value read as a value type throws.
			return (T)Value;
		}
	}
}
