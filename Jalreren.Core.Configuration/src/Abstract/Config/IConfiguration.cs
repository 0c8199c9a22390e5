/*
 * Declares an empty configuration contract with no members to implement.
 */
namespace Jalreren.Core.Configuration.Abstract.Config
{
	public interface IConfiguration
	{
	}
}
