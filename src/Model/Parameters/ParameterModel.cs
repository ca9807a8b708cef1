/*
 * Wraps one component parameter together with its required-parameter definition for editing.
 * Values (text and real) are read and written on the parameter, while the name, type and the
 * required, read-only and from-template flags are written on the definition; every setter also
 * marks the library component modified. Whether the parameter is a dictionary is decided once at
 * construction, and dictionary items are fetched on first use and then cached. IsPredefined, which
 * ParameterCollection.Clear uses to decide what to keep, combines the template flag with the
 * system-parameter check.
 */
using System.Collections.Generic;
using System.Diagnostics;

using ComponentLib;

using DxpServerSDK.Services;

using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model.Parameters;

[DebuggerDisplay("{Name}")]
public class ParameterModel
{
    public const string CommentParameterName = "Comment";
    public const string DescriptionParameterName = "Description";

    private readonly LibraryComponent libraryComponent;
    /// <summary>
    /// Filled on the first DictionaryItems read and reused after that, so later dictionary changes
    /// are not picked up.
    /// </summary>
    private List<string>? dictionaryItems;
    private IRequiredParameter? requiredParameter;
    private IParameter? parameter;

    private DXP.IEDMS_DictionaryWrapper? dictionaryWrapper;
    private bool isDictionary;

    public ParameterModel(IParameter parameter, LibraryComponent libraryComponent)
    {
        this.parameter = parameter;
        // The definition is captured once here; Name, Type and the flags all go through this
        // reference.
        requiredParameter = parameter.GetRequiredParameter();

        this.libraryComponent = libraryComponent;

        // Dictionary status needs both server support and a dictionary-type definition; the
        // wrapper is then loaded by the definition GUID.
        isDictionary = DictionaryHelper.IsDictionariesSupportedAndAllowed()
            && DXP.EDMS.EDMSUtils.IsDictionaryParameterDefinition(
                RequiredParameter?.GetParameterType(),
                RequiredParameter?.GetDefinitionType(),
                RequiredParameter?.GetDefinitionGUID());

        if (isDictionary)
        {
            // The wrapper can still come back null, which is why IsDictionary checks it as well as
            // the flag.
            dictionaryWrapper = DictionaryHelper.GetDictionary(RequiredParameter?.GetDefinitionGUID());
        }
    }

    internal IParameter? Parameter { get => parameter; }
    internal IRequiredParameter? RequiredParameter { get => requiredParameter; }

    public string Name
    {
        // Reading uses the parameter's name, but writing renames the definition.
        get => parameter.GetName();

        set
        {
            requiredParameter.SetParameterName(value);
            libraryComponent.SetModified(true);
        }
    }

    internal bool IsNameValid(string value, out string message)
    {
        message = string.Empty;
        // Null or empty names are rejected before any lookup.
        if (string.IsNullOrEmpty(value))
        {
            message = "Parameter name cannot be empty.";
            return false;
        }
        // Check in an existing parameter collection.
        if (libraryComponent.Component is not null)
        {
            for (int i = 0; i < IAbstractObjectListHelper.Count(IAbstractItemHelper.Parameters(libraryComponent.Component)); i++)
            {
                var item = IParameterListHelper.Get(IAbstractItemHelper.Parameters(libraryComponent.Component), i);
                // The comparison ignores case, so "comment" clashes with an existing "Comment";
                // the loop includes this parameter too, so its own current name is reported as
                // taken.
                if (string.Equals(value, item.GetName(), System.StringComparison.OrdinalIgnoreCase))
                {
                    message = "Parameter with name \"" + value + "\" already exist.";
                    return false;
                }
            }
        }
        else // Component has not been created yet, check in the required parameters.
        {
            // Without a component, duplicates are checked against the component set's
            // required-parameter names instead.
            for (int i = 0; i < IAbstractObjectListHelper.Count(IComponentSetHelper.RequiredParameters(libraryComponent.CmpSet)); i++)
            {
                var item = IRequiredParameterListHelper.Get(IComponentSetHelper.RequiredParameters(libraryComponent.CmpSet), i);
                if (string.Equals(value, item.GetParameterName(), System.StringComparison.OrdinalIgnoreCase))
                {
                    message = "Parameter with name \"" + value + "\" already exists.";
                    return false;
                }

            }
        }
        return true;
    }

    public DXP.EDMS.ParamType Type
    {
        get
        {
            // For an extended simple type the definition GUID names the type; otherwise the
            // parameter type GUID does, and either one is mapped to a ParamType.
            return DXP.EDMS.EDMSUtils.ParameterTypeGuidToType(DXP.EDMS.EDMSUtils.IsExtendedSimpleTypeParameterDefinition(requiredParameter.GetParameterType(), requiredParameter.GetDefinitionType(), requiredParameter.GetDefinitionGUID()) ? requiredParameter.GetDefinitionGUID() : requiredParameter.GetParameterType());
        }

        set
        {
            // Only the parameter type GUID is written; the definition type and GUID stay as they
            // were.
            requiredParameter.SetParameterType(DXP.EDMS.EDMSUtils.ParameterTypeToTypeGuid(value));
            libraryComponent.SetModified(true);
        }

    }

    public string Value
    {
        // Without a parameter, the text value reads as empty and RealValue reads as NaN.
        get => parameter?.GetValue() ?? string.Empty;

        set
        {
            parameter.SetValue(value);
            libraryComponent.SetModified(true);
        }
    }

    public double RealValue
    {
        get => parameter?.GetRealValue() ?? double.NaN;

        set
        {
            parameter.SetRealValue(value);
            libraryComponent.SetModified(true);
        }
    }

    public bool IsRequired
    {
        get => requiredParameter.GetIsRequired();

        set
        {
            requiredParameter!.SetIsRequired(value);
            libraryComponent.SetModified(true);
        }
    }


    public bool IsReadOnly
    {
        get => requiredParameter!.GetIsReadOnly();

        set
        {
            requiredParameter!.SetIsReadOnly(value);
            libraryComponent.SetModified(true);
        }
    }


    public bool IsFromTemplate
    {
        get => requiredParameter!.GetFromTemplate();

        set
        {
            requiredParameter.SetFromTemplate(value);
            libraryComponent.SetModified(true);
        }
    }

    public bool IsPredefined
    {
        // The template flag is checked first; the system check runs only when a parameter is
        // present.
        get
        {
            // If the parameter comes from a template, it is predefined.
            if (IsFromTemplate)
            {
                return true;
            }
            // If the parameter is a system parameter, return the result.
            if (parameter is not null && parameter.IsSystemParameter())
            {
                return true;
            }
            return false;
        }
    }

    public bool IsComponentLink
    {
        // Decided from the parameter's name alone.
        get => DXP.ComponentLink.IsComponentLink(parameter.GetName());
    }

    public IComponentTemplateParameter? TemplatedParameter
    {
        // Looked up by the current name in the component's templated parameters; the result is
        // null when no entry exists.
        get => libraryComponent.TemplatedParametersByName.TryGetValue(Name, out var templatedParameter) ? templatedParameter : null;
    }

    #region Dictionary Handling

    /// <summary>
    /// Gets a value indicating whether this parameter is a dictionary parameter.
    /// </summary>
    public bool IsDictionary => isDictionary && dictionaryWrapper is not null;

    /// <summary>
    /// Gets a value indicating whether the current user has the permissions required to manage the dictionaries.
    /// These permissions depend on the Vault and its DXP Server instance settings, user grants and options.
    /// </summary>
    public bool CanManageDictionaries => DictionaryHelper.CanManageDictionaries();

    /// <summary>
    /// Gets the dictionary items associated with this dictionary parameter.
    /// </summary>
    public List<string> DictionaryItems => dictionaryItems ??= dictionaryWrapper?.GetItems()?.ToList() ?? [];

    #endregion Dictionary Handling

}
