/*
 * Reuses PcbModel unchanged, overriding only the document kind, which it reports as "PCBLIB".
 */
using ComponentLib;

using SingleComponentEditor.Infrastructure;

namespace SingleComponentEditor.Model.ModelChoices;


internal class HarnessLayoutModel : PcbModel
{
    public HarnessLayoutModel(IModelChoice modelChoice, LibraryComponent libraryComponent) : base(modelChoice, libraryComponent)
    { }

    public override string DocumentKind => "PCBLIB";

}
