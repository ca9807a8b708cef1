/*
 * Presents a template item revision by its display name and GUID, both computed from the revision
 * on each access.
 */
using DXP;
using SingleComponentEditor.Infrastructure;

namespace SingleComponentEditor.Model;

class TemplateModel
{
    private readonly IULB_ItemRevision template;
    private readonly LibraryComponent libraryComponent;

    public TemplateModel(IULB_ItemRevision template, LibraryComponent libraryComponent)
    {
        this.template = template;
        this.libraryComponent = libraryComponent;
    }

    /// <summary>
    /// The name comes from Utils.GetRevisionDisplayName rather than from a raw revision field.
    /// </summary>
    public string Name => Utils.GetRevisionDisplayName(template);

    public string RevisionGuid => this.template.GetGUID();
}
