// Stand-in for the host's integrated library server module (DXP), "IntegratedLibrary": its options are kept by
// ServerOptions and read again by whoever asks, so reloading has nothing to do.
namespace DXP
{
    public interface IServerInternalOptions : IServerModule
    {
    }

    public class IntegratedLibraryModule : IServerInternalOptions, IServerOptions
    {
        public void ReloadOptions()
        {
        }
    }
}
