/*
 * Holds the outcome of ensuring vault folders: a target folder, a list of missing folders and a
 * path reported for insufficient permissions, each folder paired with its path.
 */
using System.Collections.Generic;
using DXP;
using SingleComponentEditor.Infrastructure.Interfaces;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public class FolderWithPath : VaultFolder
    {
        public FolderWithPath(IULB_Folder folder, string path)
        {
            UlbFolder = folder;
            Path = path;
        }

        /// <summary>
        /// Exposes the inherited UlbFolder under a second name.
        /// </summary>
        public IULB_Folder Folder => UlbFolder;
    }

    public class EnsureFoldersResult
    {
        public FolderWithPath TargetFolder { get; set; }
        public List<FolderWithPath> MissingFolders { get; set; }
        public string PathWithInsufficientPermissions { get; set; }
    }
}
