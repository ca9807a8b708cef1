/*
 * Plain data carriers with settable properties for dialog exchanges: release-notes results with
 * name, description and lifecycle flags or the revisions to update, task dialogs with a checkbox,
 * and vault folder picking, where a picked folder pairs the library folder object with its path
 * text. They hold no logic.
 */
using System.Collections.Generic;
using ComponentLib;
using DXP;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public class ComponentReleaseNotesDialogResult
{
    public string ReleaseNotes { get; set; }
    public string ComponentName { get; set; }
    public string Description { get; set; }
    public bool AdvancedOpen { get; set; }
    public bool KeepLifecycleState { get; set; }
}

public class TaskDialogWithCheckArgs
{
    public string Title { get; set; }
    public string Instruction { get; set; }
    public List<string> OptionList { get; set; }
    public TaskDialogIcon Icon { get; set; }
    public string CheckCaption { get; set; }
    public bool IsChecked { get; set; }
}

public class TaskDialogWithCheckResult
{
    public TaskDialogResult Result { get; set; }
    public bool IsChecked { get; set; }
}

public class VaultFolderPickerResult
{
    public bool IsPicked { get; set; }
    public VaultFolder Folder { get; set; }
}

public class VaultFolder
{
    public IULB_Folder UlbFolder { get; set; }
    public string Path { get; set; }
}

/// <summary>
/// Unlike the other carriers, this one is visible only inside its assembly.
/// </summary>
internal class ReleaseNotesDialogResult
{
    public string ReleaseNotes { get; set; }
    public IInterfaceList RevisionsToUpdate { get; set; }
}
