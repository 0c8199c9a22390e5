/*
 * Application contracts: URL, port and protocol as strings, options with section, name and string
 * form, plus an empty interface and an empty enum.
 */
using System;
using System.Collections.Generic;

namespace Jalreren.Core.Configuration.Abstract.Application
{
	public interface IApplication : IDisposable
	{
		string Url { get; set; }

		string Port { get; set; }

		string Protocol { get; set; }

		IEnumerable<IOption> Options { get; set; }
	}

	public interface IApplicationType
	{
	}

	public interface IOption
	{
		string Section { get; set; }

		string Name { get; set; }

		string AsString();
	}

	public enum StartupMode
	{
	}
}
