/*
 * Wraps a vault item revision with the vault GUID it came from. At construction it reads the
 * revision's GUID and content type once, then derives the model kind from that content type
 * through ModelHelper. Optional footprint data and a download path travel with it.
 */
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.Model.Releaser;

namespace SingleComponentEditor.Model;

public class ModelItemRevision
{

    public ModelItemRevision(IULB_ItemRevision itemRevision, string sourceVaultGUID, FootprintData footprintData = null, string downloadedPath = null)
    {
        Revision = itemRevision;
        this.SourceVaultGUID = sourceVaultGUID;
        this.SourceGUID = Revision.GetGUID();
        this.FootprintData = footprintData;
        this.DownloadedPath = downloadedPath;
        ContentTypeGUID = Revision.GetContentTypeGUID();
        ModelKind = ModelHelper.GetModelKind(ContentTypeGUID);
    }

    public IULB_ItemRevision Revision { get; }
    public string SourceVaultGUID { get; }
    public string SourceGUID { get; }
    public string ContentTypeGUID { get; }
    public string ModelKind { get; }
    public FootprintData FootprintData { get; }
    public string DownloadedPath { get; }
    /// <summary>
    /// This depends only on whether a path was passed; the path's contents are not checked.
    /// </summary>
    public bool IsRemote => DownloadedPath != null;
}
