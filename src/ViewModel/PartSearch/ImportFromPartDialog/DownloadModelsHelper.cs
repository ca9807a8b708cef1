/*
 * Downloads the models linked as children of a component revision from a vault into a folder. It
 * then sorts them by content type into symbol, footprint and simulation lists.
 */
using System.Collections.Generic;
using System.Linq;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

public static class DownloadModelsHelper
{
    public static void Download(DXP.IEDMS_Vault vault, string componentRevisionGuid, string downloadDirectory, out List<ModelInfo> symbols, out List<ModelInfo> footprints, out List<ModelInfo> simulations)
    {
        symbols = new List<ModelInfo>();
        footprints = new List<ModelInfo>();
        simulations = new List<ModelInfo>();
        // An empty revision GUID returns three empty lists without contacting the vault.
        if (string.IsNullOrEmpty(componentRevisionGuid))
        {
            return;
        }

        // The child revision GUIDs are joined with "|" so a single vault query fetches all of
        // them.
        string[] childRevisionGuids = VaultHelper.GetItemRevisionLinks(vault, componentRevisionGuid).ToArray().Select((DXP.IULB_ItemRevisionLink r) => r.GetChildItemRevisionGUID())
            .ToArray();
        DXP.IULB_ItemRevision[] itemRevisions = EnumerableExtensions.AsEnumerable<DXP.IULB_ItemRevision>(
                DXP.IULB_ItemRevisionsResultHelper.GetItemRevisions(
                    DXP.IEDMS_VaultHelper.GetItemRevisionsByGUID(vault, string.Join("|", childRevisionGuids), new DXP.TEDMS_VaultFlagSet(new DXP.TEDMS_VaultFlag[1]), null, null)))
            .ToArray();
        // fileNames is read by the same index as itemRevisions, so the download must return one
        // name per revision, in the same order.
        string[] fileNames = VaultHelper.DownloadItemRevisionsFromVault(vault, itemRevisions, downloadDirectory);
        for (int i = 0; i < itemRevisions.Length; i++)
        {
            DXP.IULB_ItemRevision itemRevision = itemRevisions[i];
            string fileName = fileNames[i];
            ModelInfo item = new ModelInfo(itemRevision, fileName);
            // A revision whose content type matches none of the three values is still downloaded
            // but goes into no list.
            switch (itemRevision.GetContentTypeGUID())
            {
                case "CB22DA24-E317-11DF-B822-12313F0024A2":
                    symbols.Add(item);
                    break;
                case "CB09A478-E317-11DF-B822-12313F0024A2":
                    footprints.Add(item);
                    break;
                case "CB8A2ED6-E317-11DF-B822-12313F0024A2":
                    simulations.Add(item);
                    break;
            }
        }
    }
}
