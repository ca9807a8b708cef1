// Stand-in for the host's component library server module "UnifiedComponent" (ComponentLib): item name generators
// for the vault stand-in, and the replacement of model revision links in components that use a re-released model.
using System.Collections.Generic;
using DXP;

namespace ComponentLib
{
    /// <summary>
    /// DownloadWithReplacementComponentLinks returns false unless it is given a vault and an
    /// interface list. Otherwise it returns true. GetItemNameGenerator builds a new
    /// BatchItemNameGenerator on each call.
    /// </summary>
    public interface IReplaceComponentRevisionLinkInfo
    {
    }

    public class ReplaceComponentRevisionLinkInfo : IReplaceComponentRevisionLinkInfo
    {
        public string OldRevisionGUID;
        public IULB_ItemRevision NewRevision;
        public IInterfaceList ComponentRevisions;
    }

    public interface IComponentLibraryManager : IServerModule
    {
        IReplaceComponentRevisionLinkInfo CreateReplaceComponentRevisionLinkInfo(string oldRevisionGuid, IULB_ItemRevision newRevision, IInterfaceList componentRevisions);
        bool DownloadWithReplacementComponentLinks(object vault, object replaceInfoList);
        IBatchItemNameGenerator GetItemNameGenerator(IEDMS_Vault vault, IULB_Folder folder, IULB_ContentType contentType);
    }

    public static class IComponentLibraryManagerHelper
    {
        public static IReplaceComponentRevisionLinkInfo CreateReplaceComponentRevisionLinkInfo(IComponentLibraryManager manager, string oldRevisionGuid, IULB_ItemRevision newRevision, IInterfaceList componentRevisions) =>
            manager.CreateReplaceComponentRevisionLinkInfo(oldRevisionGuid, newRevision, componentRevisions);
    }

    // No documents are opened for the affected components here: each download request is kept in Downloads.
    public class ComponentLibraryManager : IComponentLibraryManager
    {
        public readonly List<IReplaceComponentRevisionLinkInfo> Downloads = new List<IReplaceComponentRevisionLinkInfo>();

        public IReplaceComponentRevisionLinkInfo CreateReplaceComponentRevisionLinkInfo(string oldRevisionGuid, IULB_ItemRevision newRevision, IInterfaceList componentRevisions) =>
            new ReplaceComponentRevisionLinkInfo { OldRevisionGUID = oldRevisionGuid, NewRevision = newRevision, ComponentRevisions = componentRevisions };

        public bool DownloadWithReplacementComponentLinks(object vault, object replaceInfoList)
        {
            if (!(vault is IEDMS_Vault) || !(replaceInfoList is IInterfaceList list))
            {
                return false;
            }

            foreach (IReplaceComponentRevisionLinkInfo info in list)
            {
                Downloads.Add(info);
            }

            return true;
        }

        public IBatchItemNameGenerator GetItemNameGenerator(IEDMS_Vault vault, IULB_Folder folder, IULB_ContentType contentType) =>
            new BatchItemNameGenerator(vault, folder, contentType);
    }
}
