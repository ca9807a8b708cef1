// placeholder, owner: vault (DxpServerSdk.Helpers). The supply area's PartChoiceViewModel base takes the command sender.
namespace DxpServerSdk.Helpers
{
    public class DxpCommandSender : Altium.SupplyChain.Views.Services.ICommandSender
    {
        public static DxpCommandSender Instance { get; } = new DxpCommandSender();
    }
}
