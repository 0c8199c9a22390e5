/*
 * A contract for entities identified by string Id and Name.
 */
namespace Jalreren.Core.Configuration.Abstract.Core
{
	public interface IEntity
	{
		string Id { get; set; }

		string Name { get; set; }
	}
}
