/*
 * Reuses SchModel unchanged for a model choice and library component, overriding only the document
 * kind, which it reports as "HarnessLibrary".
 */
using ComponentLib;

using SingleComponentEditor.Infrastructure;

namespace SingleComponentEditor.Model.ModelChoices;

internal class HarnessConnectivityModel : SchModel
{
    public HarnessConnectivityModel(IModelChoice modelChoice, LibraryComponent libraryComponent) : base(modelChoice, libraryComponent)
    { }

    public override string DocumentKind => "HarnessLibrary";

}
