// Stand-in for the host's SCR.Views.WPF namespaces: the plug-in imports them but calls nothing of them.
namespace SCR.Views.WPF
{
    public static class WpfViews
    {
    }
}

namespace SCR.Views.WPF.MessageBox
{
    public static class MessageBoxes
    {
    }
}
