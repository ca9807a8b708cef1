/*
 * Data holder pairing a row object with an array of selected column indexes.
 */
namespace SingleComponentEditor.ViewModel.Common
{
    public class SelectedRowCells
    {
        public object Row { get; set; }

        public int[] ColumnIndexes { get; set; }
    }
}
