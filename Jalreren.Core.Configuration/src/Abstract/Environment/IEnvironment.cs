/*
 * Declares an empty environment contract with no members to implement.
 */
namespace Jalreren.Core.Configuration.Abstract.Environment
{
	public interface IEnvironment
	{
	}
}
