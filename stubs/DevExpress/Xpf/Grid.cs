// Stand-in for DevExpress.Xpf.Grid (grid control and the event args its commands receive) and DevExpress.Xpf.Core.
namespace DevExpress.Xpf.Grid
{
    public class GridColumn
    {
        public string FieldName { get; set; }
    }

    public class DataViewBase
    {
        public bool IsEditing { get; set; }
    }

    public class GridControl
    {
        public DataViewBase View { get; set; } = new DataViewBase();
    }

    public class ShowingEditorEventArgs
    {
        public object Row { get; set; }
        public GridColumn Column { get; set; }
        public bool Cancel { get; set; }
    }

    public class PastingFromClipboardEventArgs
    {
        public object Source { get; set; }
        public bool Handled { get; set; }
    }
}

namespace DevExpress.Xpf.Core
{
    // The plug-in imports the namespace but calls nothing of it.
    public static class ThemeManager
    {
    }
}
