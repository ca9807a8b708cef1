/*
 * Pairs a vault item revision with the local path of the model downloaded from it; both are fixed
 * at construction.
 */
using DXP;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
    public class ModelInfo
    {
        public ModelInfo(IULB_ItemRevision revision, string path)
        {
            Revision = revision;
            Path = path;
        }

        public IULB_ItemRevision Revision { get; }

        public string Path { get; }
    }
}
