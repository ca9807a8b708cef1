// Stand-in for the host's integrated library server module options (DXP), the "IntegratedLibrary" server module.
namespace DXP
{
    public interface IServerInternalOptions : IServerModule
    {
    }
}
