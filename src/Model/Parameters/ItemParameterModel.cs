/*
 * Read-only view of one IEDM_Parameter whose Name (its HRID) and Value are fetched from the
 * parameter on every access, so they follow any later changes to it.
 */
#nullable enable
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;

using DXP;

namespace SingleComponentEditor.Model.Parameters;

internal class ItemParameterModel
{

    private readonly LibraryComponent libraryComponent;

    public ItemParameterModel(IEDM_Parameter parameter, LibraryComponent libraryComponent) {

        this.parameter = parameter;

        this.libraryComponent = libraryComponent;
    }


    private readonly IEDM_Parameter parameter;
    public string Name { get { return parameter.GetHRID(); } }
    public string Value { get { return parameter.GetParameterValue(); } }
}
