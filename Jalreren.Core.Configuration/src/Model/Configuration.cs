/*
 * Holds the loaded configuration graph: environment, data access types and entries, application
 * types and applications. Load fills these from the static seed, replacing whatever was there, and
 * Dispose only drops the references.
 */
using log4net;
using System.Collections.Generic;
using Jalreren.Core.Configuration.Abstract.Application;
using Jalreren.Core.Configuration.Abstract.Config;
using Jalreren.Core.Configuration.Abstract.DataAccess;

namespace Jalreren.Core.Configuration.Model
{
	public class Configuration : IConfiguration
	{
		public Configuration() : this(null)
		{
		}

		/// <param name="logger"></param>
		public Configuration(string logger)
		{
			// A null name falls back to the logger named "Configuration".
			if (logger == null)
			{
				_log = LogManager.GetLogger("Configuration");
			}
			else
			{
				_log = LogManager.GetLogger(logger);
			}
		}

		/// <summary>
		/// Static, so each constructor call replaces the logger used by every instance.
		/// </summary>
		private static ILog _log { get; set; }

		public Abstract.Environment.IEnvironment Environment { get; set; }

		public IEnumerable<IDataAccessType> DataAccessTypes { get; set; }

		public IEnumerable<IDataAccess> DataAccessList { get; set; }

		public IEnumerable<IApplicationType> ApplicationTypes { get; set; }

		public IEnumerable<IApplication> ApplicationList { get; set; }

		public IEnumerable<IDataAccessType> DataAccessTypeList { get; set; }

		public IEnumerable<IApplicationType> ApplicationTypeList { get; set; }

		/// <summary>
		/// Copies five of the seed's properties; DataAccessTypeList and ApplicationTypeList are not
		/// touched here.
		/// </summary>
		public void Load()
		{
			var config = Seed.GenerateData();
			Environment = config.Environment;
			DataAccessTypes = config.DataAccessTypes;
			DataAccessList = config.DataAccessList;
			ApplicationTypes = config.ApplicationTypes;
			ApplicationList = config.ApplicationList;

		}

		/// <summary>
		/// Clears references without calling Dispose on the applications or data access entries
		/// they hold.
		/// </summary>
		public void Dispose()
		{
			Environment = null;
			DataAccessTypes = null;
			DataAccessList = null;
			ApplicationTypes = null;
			ApplicationList = null;
			DataAccessTypeList = null;
			ApplicationTypeList = null;
		}
	}
}
