using System.Collections.Generic;

using DXP;

namespace SingleComponentEditor.Model.Parameters;

/// <summary>
/// Provides utility methods and extension methods for working with IStrings interfaces.
/// </summary>
static class DictionaryHelper
{
    /// <summary>
    /// Checks whether the currently connected Vault and its DXP Server instance support dictionaries
    /// and are configured to allow managing dictionaries.
    /// </summary>
    public static bool IsDictionariesSupportedAndAllowed()
    {
        var dxpServerManager = Utils.GetDXPServerManager();
        var vault = dxpServerManager?.GetEnterpriseVault();

        // All three checks must pass. A missing server manager or vault gives false instead of
        // throwing, and `is true` treats anything other than true as unsupported.
        return vault != null
            && vault.IsFeatureSupported("DictionariesSupport") is true // Server instance supports Dictionaries setting.
            && Utils.IsSuffixedFeatureAllowed(vault, "Altium_AFS_Dictionaries"); // Value of Dictionaries setting does not forbid managing.
    }

    /// <summary>
    /// Checks whether the current user has the permissions required to access the dictionary management page.
    /// These permissions depend on the Dictionaries server setting value and user grants.
    /// </summary>
    public static bool CanManageDictionaries()
    {
        // The server-side check comes first, so no management permission is reported while the
        // Dictionaries setting forbids managing.
        if (!IsDictionariesSupportedAndAllowed())
        {
            return false;
        }

        var dxpServerManager = Utils.GetDXPServerManager();
        var dictionariesManagerWrapper = dxpServerManager?.GetDictionariesManagerWrapper();

        if (dictionariesManagerWrapper is null)
        {
            return false;
        }

        return dictionariesManagerWrapper.HasManagementPermissions();
    }

    /// <summary>
    /// Opens Dictionary management web page in default browser.
    /// </summary>
    public static void ManageDictionaries()
    {
        // Returns without any signal when dictionaries are unavailable or no wrapper exists, so
        // the caller cannot tell whether a page was opened.
        if (!IsDictionariesSupportedAndAllowed())
        {
            return;
        }

        var dxpServerManager = Utils.GetDXPServerManager();
        var dictionariesManagerWrapper = dxpServerManager?.GetDictionariesManagerWrapper();

        if (dictionariesManagerWrapper is null)
        {
            return;
        }

        dictionariesManagerWrapper.OpenManagementPage();
    }

    /// <summary>
    /// Gets the dictionary from Altium 365 Vault using the specified unique identifier (GUID).
    /// </summary>
    /// <param name="dictionaryGUID">The unique identifier (GUID) of the dictionary to retrieve.</param>
    /// <returns>
    /// An IEDMS_DictionaryWrapper instance representing the dictionary with the specified GUID,
    /// or null if the dictionaries are not supported.
    /// </returns>
    public static IEDMS_DictionaryWrapper? GetDictionary(string dictionaryGUID)
    {
        // Null covers both cases, unsupported dictionaries and a missing wrapper, so callers must
        // handle null either way.
        if (!IsDictionariesSupportedAndAllowed())
        {
            return null;
        }

        var dxpServerManager = Utils.GetDXPServerManager();
        var dictionariesManagerWrapper = dxpServerManager?.GetDictionariesManagerWrapper();

        if (dictionariesManagerWrapper is null)
        {
            return null;
        }

        return dictionariesManagerWrapper.GetDictionary(dictionaryGUID);
    }

    /// <summary>
    /// Convert IStrings to a List<string>.
    /// This method is useful when working with components' 'Dictionary' parameter type.
    /// 
    /// Note: Native DXP layer, does not handle enumerator pattern with foreach loop.
    /// You need to use the counter approach, which is more complex in terms of code.
    /// A helper method that converts `IStrings` to `List<string>` is recommended for
    /// working with collections, or getting data from the native side through `IStrings`,
    /// </summary>
    /// <param name="strings">Native strings collection.</param>
    public static List<string> ToList(this IStrings strings)
    {
        var list = new List<string>();
        // The count is read once before the loop, so items added to the native collection while
        // copying are not included.
        var count = strings.GetCount();
        for (int i = 0; i < count; i++)
        {
            list.Add(strings.GetItem(i));
        }
        return list;
    }

    /// <summary>
    /// Checks if the specified value exists as a valid item in the specified dictionary.
    /// Users can have their permissions restricted from accessing the Dictionary.
    /// <br/>
    /// If the user does not have permissions to view the Dictionary content, they may not be able to determine whether
    /// a value exists in the Dictionary or not, however, this method will always fail and return false.
    /// </summary>
    /// <param name="dictionaryGUID">The unique identifier (GUID) of the dictionary.</param>
    /// <param name="value">The value to validate.</param>
    /// <returns>True if the value exists as a valid item in the dictionary; otherwise, false.</returns>
    /// <remarks>
    /// This method checks if User is grant enough privileges to view the specified Dictionary content.
    /// </remarks>
    public static bool ValidateValue(string dictionaryGUID, string value)
    {
        // When dictionaries are unsupported or forbidden, every value passes validation.
        if (!IsDictionariesSupportedAndAllowed())
        {
            return true;
        }

        var dxpServerManager = Utils.GetDXPServerManager();
        var dictionariesManagerWrapper = dxpServerManager?.GetDictionariesManagerWrapper();

        if (dictionariesManagerWrapper is null)
        {
            // When dictionaries are supported but the wrapper cannot be obtained, every value is
            // rejected instead.
            return false;
        }

        return dictionariesManagerWrapper.ValidateValue(dictionaryGUID, value);
    }
}
