/*
 * Data access records: an entry points to its access type and provider type and holds
 * provider-specific access details as an object. Each access type lists its provider types, and
 * each provider type names the keys its access info must carry.
 */
using System.Collections.Generic;
using Jalreren.Core.Configuration.Abstract.Core;
using Jalreren.Core.Configuration.Abstract.DataAccess;

namespace Jalreren.Core.Configuration.Model.DataAccess
{
	public class DataAccess : IDataAccess
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public IDataAccessType Type { get; set; }

		public IDataProviderType DataProviderType { get; set; }

		public object AccessInfo { get; set; }

		/// <summary>
		/// Disposing the entry also clears lists on its Type, which can be an instance shared with
		/// the configuration's DataAccessTypes.
		/// </summary>
		public void Dispose()
		{
			Type?.Dispose();
			DataProviderType?.Dispose();
		}
	}


	public class DataAccessType : IDataAccessType
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public IEnumerable<IDataProviderType> DataProviderTypes { get; set; }

		public void Dispose()
		{
			DataProviderTypes = null;
		}
	}

	public class DataProviderType : IDataProviderType
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public IEnumerable<string> AccessInfoKeys { get; set; }

		public void Dispose()
		{
			AccessInfoKeys = null;
		}
	}
}
