// Stand-in for the host SDK's component library objects (ComponentLib): plain objects holding what the
// .CmpLib document stores; ComponentLibraryDocument loads and saves them.
using System;
using System.Collections.Generic;

namespace ComponentLib
{
    public interface IRequiredParameter
    {
        string GetParameterName();
        void SetParameterName(string value);
        string GetParameterType();
        void SetParameterType(string value);
        string GetDefinitionGUID();
        string GetDefinitionType();
        string GetDefaultValue();
        bool GetIsRequired();
        void SetIsRequired(bool value);
        bool GetIsReadOnly();
        void SetIsReadOnly(bool value);
        bool GetFromTemplate();
        void SetFromTemplate(bool value);
        void SetVisible(bool value);
        bool IsSystemParameter();
    }

    public class RequiredParameterObject : IRequiredParameter
    {
        public string Name = string.Empty, Type = string.Empty, DefinitionGuid = string.Empty, DefaultValue = string.Empty, DefinitionType = string.Empty;
        public bool IsRequired, IsReadOnly, FromTemplate, Visible = true;

        public string GetParameterName() => Name;
        public void SetParameterName(string value) => Name = value ?? string.Empty;
        public string GetParameterType() => Type;
        public void SetParameterType(string value) => Type = value ?? string.Empty;
        public string GetDefinitionGUID() => DefinitionGuid;
        public string GetDefinitionType() => DefinitionType;
        public string GetDefaultValue() => DefaultValue;
        public bool GetIsRequired() => IsRequired;
        public void SetIsRequired(bool value) => IsRequired = value;
        public bool GetIsReadOnly() => IsReadOnly;
        public void SetIsReadOnly(bool value) => IsReadOnly = value;
        public bool GetFromTemplate() => FromTemplate;
        public void SetFromTemplate(bool value) => FromTemplate = value;
        public void SetVisible(bool value) => Visible = value;
        public bool IsSystemParameter() => Name.StartsWith("@", StringComparison.Ordinal);
    }

    public interface IParameter
    {
        string GetName();
        string GetValue();
        void SetValue(string value);
        double GetRealValue();
        void SetRealValue(double value);
        IRequiredParameter GetRequiredParameter();
        void SetRequiredParameter(IRequiredParameter value);
        bool IsSystemParameter();
    }

    public class ParameterObject : IParameter
    {
        public string Name = string.Empty, Value = string.Empty;
        public double RealValue = double.NaN;
        public IRequiredParameter Required;

        public string GetName() => Required?.GetParameterName() ?? Name;
        public string GetValue() => Value;
        public void SetValue(string value) => Value = value ?? string.Empty;
        public double GetRealValue() => RealValue;
        public void SetRealValue(double value) => RealValue = value;
        public IRequiredParameter GetRequiredParameter() => Required;
        public void SetRequiredParameter(IRequiredParameter value) => Required = value;
        public bool IsSystemParameter() => GetName().StartsWith("@", StringComparison.Ordinal);
    }

    public interface IRequiredModel
    {
        string GetID();
        void SetId(string value);
        string GetModelKind();
        void SetModelKind(string value);
        bool GetIsReadOnly();
        bool GetIsRequired();
        bool GetIsSystemModel();
        bool GetFromTemplate();
        IModelLink GetDefaultModelLink();
    }

    public class RequiredModelObject : IRequiredModel
    {
        public string Id = string.Empty, Kind = string.Empty;
        public bool IsReadOnly, IsRequired, IsSystemModel, FromTemplate;
        public IModelLink DefaultModelLink;

        public string GetID() => Id;
        public void SetId(string value) => Id = value ?? string.Empty;
        public string GetModelKind() => Kind;
        public void SetModelKind(string value) => Kind = value ?? string.Empty;
        public bool GetIsReadOnly() => IsReadOnly;
        public bool GetIsRequired() => IsRequired;
        public bool GetIsSystemModel() => IsSystemModel;
        public bool GetFromTemplate() => FromTemplate;
        public IModelLink GetDefaultModelLink() => DefaultModelLink;
    }

    public interface IModelLink
    {
        string GetModelKind();
        void SetModelKind(string value);
        string GetModelName();
        void SetModelName(string value);
        string GetAltPath();
        void SetAltPath(string value);
        string GetVaultGUID();
        void SetVaultGUID(string value);
        string GetFolderGUID();
        void SetFolderGUID(string value);
        string GetItemGUID();
        void SetItemGUID(string value);
        string GetRevisionGUID();
        void SetRevisionGUID(string value);
        string GetRevisionId();
        void SetRevisionId(string value);
        string GetSourceVaultGUID();
        void SetSourceVaultGUID(string value);
        string GetSourceItemGUID();
        void SetSourceItemGUID(string value);
        string GetSourceRevisionGUID();
        void SetSourceRevisionGUID(string value);
        bool GetModelModified();
        void SetModelModified(bool value);
    }

    public class ModelLinkObject : IModelLink
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public bool Modified;

        private string Read(string key) => Values.TryGetValue(key, out var value) ? value : string.Empty;
        private void Write(string key, string value) => Values[key] = value ?? string.Empty;

        public string GetModelKind() => Read("ModelKind");
        public void SetModelKind(string value) => Write("ModelKind", value);
        public string GetModelName() => Read("ModelName");
        public void SetModelName(string value) => Write("ModelName", value);
        public string GetAltPath() => Read("AltPath");
        public void SetAltPath(string value) => Write("AltPath", value);
        public string GetVaultGUID() => Read("VaultGUID");
        public void SetVaultGUID(string value) => Write("VaultGUID", value);
        public string GetFolderGUID() => Read("FolderGUID");
        public void SetFolderGUID(string value) => Write("FolderGUID", value);
        public string GetItemGUID() => Read("ItemGUID");
        public void SetItemGUID(string value) => Write("ItemGUID", value);
        public string GetRevisionGUID() => Read("RevisionGUID");
        public void SetRevisionGUID(string value) => Write("RevisionGUID", value);
        public string GetRevisionId() => Read("RevisionId");
        public void SetRevisionId(string value) => Write("RevisionId", value);
        public string GetSourceVaultGUID() => Read("SourceVaultGUID");
        public void SetSourceVaultGUID(string value) => Write("SourceVaultGUID", value);
        public string GetSourceItemGUID() => Read("SourceItemGUID");
        public void SetSourceItemGUID(string value) => Write("SourceItemGUID", value);
        public string GetSourceRevisionGUID() => Read("SourceRevisionGUID");
        public void SetSourceRevisionGUID(string value) => Write("SourceRevisionGUID", value);
        public bool GetModelModified() => Modified;
        public void SetModelModified(bool value) => Modified = value;
    }

    public interface IModelChoice
    {
        IRequiredModel GetRequiredModel();
        void SetRequiredModel(IRequiredModel value);
        IModelLink GetModelLink();
        void SetModelLink(IModelLink value);
        string GetMapAsString();
        void SetMapAsString(string value);
        int GetWhereUsedCount();
        bool SupportsPinMapping();
        bool HasCustomPinMapping();
    }

    public class ModelChoiceObject : IModelChoice
    {
        public IRequiredModel Required;
        public IModelLink Link;
        public string Map = string.Empty;

        public IRequiredModel GetRequiredModel() => Required;
        public void SetRequiredModel(IRequiredModel value) => Required = value;
        public IModelLink GetModelLink() => Link;
        public void SetModelLink(IModelLink value) => Link = value;
        public string GetMapAsString() => Map;
        public void SetMapAsString(string value) => Map = value ?? string.Empty;
        public int GetWhereUsedCount() => 0;
        public bool SupportsPinMapping() => Required?.GetModelKind() == "PCBLIB" || Required?.GetModelKind() == "SIM";
        public bool HasCustomPinMapping() => SupportsPinMapping() && !string.IsNullOrEmpty(Map);
    }

    public static class IModelChoiceHelper
    {
        public static IModelLink GetModelLink(IModelChoice choice) => choice.GetModelLink();
        public static IRequiredModel GetRequiredModel(IModelChoice choice) => choice.GetRequiredModel();
    }

    public interface IRequiredPartChoice
    {
        string GetName();
        void SetName(string value);
        void SetVisible(bool value);
    }

    public class RequiredPartChoiceObject : IRequiredPartChoice
    {
        public string Name = string.Empty;
        public bool Visible = true;

        public string GetName() => Name;
        public void SetName(string value) => Name = value ?? string.Empty;
        public void SetVisible(bool value) => Visible = value;
    }

    public interface IPartChoiceData
    {
        string GetGUID();
        IRequiredPartChoice GetRequiredPartChoice();
        void SetRequiredPartChoice(IRequiredPartChoice value);
        string GetManufacturerName();
        void SetManufacturerName(string value);
        string GetMPN();
        void SetMPN(string value);
        string GetDescription();
        void SetDescription(string value);
        int GetPartChoiceType();
        void SetPartChoiceType(int value);
        string GetPartID();
        void SetPartID(string value);
        string GetPartSourceGUID();
        void SetPartSourceGUID(string value);
        string GetManagedPartGUID();
        void SetManagedPartGUID(string value);
        int GetRank();
        void SetRank(int value);
    }

    public class PartChoiceDataObject : IPartChoiceData
    {
        public string Guid = string.Empty;
        public string Manufacturer = string.Empty, Mpn = string.Empty, Description = string.Empty, PartId = string.Empty,
            PartSourceGuid = string.Empty, ManagedPartGuid = string.Empty;
        public int PartChoiceType, Rank;
        public IRequiredPartChoice Required;
        public readonly SubPartChoiceDataListObject SubPartChoices = new SubPartChoiceDataListObject();

        public string GetGUID() => Guid;
        public IRequiredPartChoice GetRequiredPartChoice() => Required;
        public void SetRequiredPartChoice(IRequiredPartChoice value) => Required = value;
        public string GetManufacturerName() => Manufacturer;
        public void SetManufacturerName(string value) => Manufacturer = value ?? string.Empty;
        public string GetMPN() => Mpn;
        public void SetMPN(string value) => Mpn = value ?? string.Empty;
        public string GetDescription() => Description;
        public void SetDescription(string value) => Description = value ?? string.Empty;
        public int GetPartChoiceType() => PartChoiceType;
        public void SetPartChoiceType(int value) => PartChoiceType = value;
        public string GetPartID() => PartId;
        public void SetPartID(string value) => PartId = value ?? string.Empty;
        public string GetPartSourceGUID() => PartSourceGuid;
        public void SetPartSourceGUID(string value) => PartSourceGuid = value ?? string.Empty;
        public string GetManagedPartGUID() => ManagedPartGuid;
        public void SetManagedPartGUID(string value) => ManagedPartGuid = value ?? string.Empty;
        public int GetRank() => Rank;
        public void SetRank(int value) => Rank = value;
    }

    public static class IPartChoiceDataHelper
    {
        public static ISubPartChoiceDataList GetSubPartChoiceDatas(IPartChoiceData data) => ((PartChoiceDataObject)data).SubPartChoices;
    }
}
