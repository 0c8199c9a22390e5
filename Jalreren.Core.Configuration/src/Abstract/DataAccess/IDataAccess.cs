/*
 * Three empty contracts for data access, all of them disposable.
 */
using System;

namespace Jalreren.Core.Configuration.Abstract.DataAccess
{
	public interface IDataAccess : IDisposable
	{
	}

	public interface IDataAccessType : IDisposable
	{
	}

	public interface IDataProviderType : IDisposable
	{
	}
}
