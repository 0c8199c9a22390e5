/*
 * Three member-less contracts: IContext, IBootstapper and IServiceProxy.
 */
namespace Jalreren.Core.Service.Abstract.Context
{
    public interface IContext
    {
    }

    public interface IBootstapper
    {
    }

    public interface IServiceProxy
    {
    }
}
