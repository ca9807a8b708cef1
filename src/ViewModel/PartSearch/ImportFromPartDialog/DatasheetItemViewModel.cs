/*
 * Holds one datasheet row of the import dialog: link, tooltip, source and flags fixed at
 * construction, plus a display name that can be changed later. Its import action is Add while
 * checked and null otherwise.
 */
using System;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;

public class DatasheetItemViewModel : AspectItemBase
{
    public string DisplayName { get; private set; }

    public string Name { get; }

    public string Datasheet { get; }

    public string ToolTip { get; }

    public string Source { get; }

    public Uri Uri { get; }

    public string Tooltip { get; }

    public bool Exists { get; }

    public bool IsExternal { get; }

    public bool IsManufacturer { get; }

    public bool IsIhsMarkit { get; }

    public override ImportAspectItemAction? Action
    {
        get
        {
            if (!IsChecked)
            {
                return null;
            }

            return ImportAspectItemAction.Add;
        }
    }

    public DatasheetItemViewModel(string displayName, Uri uri, string tooltip, string source, bool exists, bool isExternal, bool isManufacturer = false)
    {
        DisplayName = displayName;
        Uri = uri;
        Tooltip = tooltip;
        Source = source;
        Exists = exists;
        IsExternal = isExternal;
        IsManufacturer = isManufacturer;
        // An exact, case-sensitive comparison of Source with one fixed provider string.
        IsIhsMarkit = string.Equals(Source, "IHS Markit");
    }

    public void SetDisplayName(string displayName)
    {
        DisplayName = displayName;
        // DisplayName has a private setter that raises no change, so this method notifies the view
        // itself.
        RaisePropertyChanged("DisplayName");
    }
}
