/*
 * Exposes a datasheet model choice's size, file name, caption, hash, vault GUID, item GUID and
 * alternate path as properties that are all stored in the model choice's single parameter-map
 * string. Every getter parses that string for one named entry, and every setter rewrites the whole
 * string with one entry changed. Opening the document may first download the file from the vault
 * and record its local path in AltPath, then starts that path through the process helper.
 */
using System.IO;

using ComponentLib;

using DXP;

using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model.ModelChoices;

[System.Diagnostics.DebuggerDisplay("{FileName}")]
internal class DatasheetModel : ModelChoiceModelBase
{
    /// <summary>
    /// These are the entry names within the map string; renaming one means values already stored
    /// under the old name are no longer read.
    /// </summary>
    public const string SizeParameterName = "FileSize";
    public const string ShortFileNameParameterName = "FileName";
    public const string CaptionParameterName = "Caption";
    public const string HashParameterName = "FileHash";
    public const string VaultGuidParameterName = "VaultGuid";
    public const string ItemGuidParameterName = "ItemGuid";
    public const string AltPathParameterName = "AltPath";

    public DatasheetModel(IModelChoice modelChoice, LibraryComponent libraryComponent) : base(modelChoice, libraryComponent)
    { }

    public override string DocumentKind => "Datasheet";

    public string Size
    {
        get => GetParameterValue(SizeParameterName);
        set => SetParameterValue(SizeParameterName, value);
    }

    public string FileName
    {
        get => GetParameterValue(ShortFileNameParameterName);
        set => SetParameterValue(ShortFileNameParameterName, value);
    }

    public string Caption
    {
        get => GetParameterValue(CaptionParameterName);
        set => SetParameterValue(CaptionParameterName, value);
    }

    public string Hash
    {
        get => GetParameterValue(HashParameterName);
        set => SetParameterValue(HashParameterName, value);
    }

    public override string VaultGuid
    {
        get => GetParameterValue(VaultGuidParameterName);
        set => SetParameterValue(VaultGuidParameterName, value);
    }

    public override string ItemGuid
    {
        get => GetParameterValue(ItemGuidParameterName);
        set => SetParameterValue(ItemGuidParameterName, value);
    }

    public override string AltPath
    {
        get => GetParameterValue(AltPathParameterName);
        set => SetParameterValue(AltPathParameterName, value);
    }

    private string ParamMap
    {
        get => ModelChoice.GetMapAsString();
        set => ModelChoice.SetMapAsString(value);
    }

    private string GetParameterValue(string paramName)
    {
        // The value starts as empty and is filled by reference, so if the utility leaves it
        // untouched, an empty string is returned.
        string value = string.Empty;
        Utils.GetParamterValue(ParamMap, paramName, ref value);
        return value;
    }

    private void SetParameterValue(string paramName, string value)
    {
        // This is a read-modify-write: the full map is fetched, one entry is updated, then the map
        // is stored back, which keeps the other entries; each property set does one such round
        // trip.
        string paramMap = ParamMap;
        DxpUtils.SetParameterValue(ref paramMap, paramName, value);
        ParamMap = paramMap;
    }

    internal void OpenDocument()
    {
        // Only a released, non-local datasheet is downloaded; the returned path is written to
        // AltPath, so it is saved in the map and then checked and opened below.
        if (IsLocal is false && IsReleased)
        {
            AltPath = VaultHelper.DownloadDatasheetFromVault(Vault, ItemGuid, FileName);
        }

        // In any unexpected case, when both hash and item guid is undefined
        // in where the model choice doesn't provide us with the
        // location of the file, throw an exception.
        if (string.IsNullOrEmpty(AltPath))
        {
            throw new FileNotFoundException("Datasheet location is unknown.");
        }
        ProcessHelper.SafeStartProcess(AltPath);
    }
}
