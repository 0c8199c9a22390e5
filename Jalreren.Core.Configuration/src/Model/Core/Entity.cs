/*
 * Base record with a string Id and display Name.
 */
using Jalreren.Core.Configuration.Abstract.Core;

namespace Jalreren.Core.Configuration.Model.Core
{
	public class Entity : IEntity
	{
		public string Id { get; set; }

		public string Name { get; set; }
	}
}
