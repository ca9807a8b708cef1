// Stand-in for the host SDK command sender (DxpServerSdk.Helpers) that the supply-chain part view models take.
namespace DxpServerSdk.Helpers
{
    public class DxpCommandSender : Altium.SupplyChain.Views.Services.ICommandSender
    {
        public static DxpCommandSender Instance { get; } = new DxpCommandSender();
    }
}
