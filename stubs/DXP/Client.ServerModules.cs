// Stand-in for the host client's server modules (DXP): the component library module "UnifiedComponent" and the integrated library are loaded.
namespace DXP
{
    public partial class Client
    {
        public Client()
        {
            ServerModules["UnifiedComponent"] = new ComponentLib.ComponentLibraryManager();
            ServerModules["IntegratedLibrary"] = new IntegratedLibraryModule();
        }
    }
}
