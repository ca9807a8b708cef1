// Stand-in for DevExpress.Mvvm.POCO: the plug-in imports the namespace but calls nothing of it.
namespace DevExpress.Mvvm.POCO
{
    public static class POCOViewModelExtensions
    {
    }
}
