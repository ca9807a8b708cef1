namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

/// <summary>
/// Choice of how an imported aspect item is applied to the component.
/// </summary>
public enum ImportAspectItemAction
{
    Add,
    Overwrite,
    Reuse
}
