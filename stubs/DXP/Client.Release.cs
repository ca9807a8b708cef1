// Stand-in for the host client's server modules (DXP): the component library module "UnifiedComponent" is loaded.
namespace DXP
{
    public partial class Client
    {
        public Client()
        {
            ServerModules["UnifiedComponent"] = new ComponentLib.ComponentLibraryManager();
        }
    }
}
