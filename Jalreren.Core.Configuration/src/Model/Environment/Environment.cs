/*
 * Identifies the company the configuration belongs to.
 */
using System;
using Jalreren.Core.Configuration.Abstract.Environment;

namespace Jalreren.Core.Configuration.Model.Environment
{
	public class Environment : IEnvironment
	{
		public Guid CompanyId { get; set; }

		public string CompanyName { get; set; }
	}
}
