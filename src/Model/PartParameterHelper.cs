/*
 * Extension methods that turn a supply-chain Parameter into display text, passing both name and
 * value through StringHelper.ReplaceTabChar.
 */
using Altium.Edp.SupplyChain.Contracts.Dto;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model;

static class PartParameterHelper
{
    public static string GetValue(this Parameter supplyChainParameter)
    {
        // The value text is joined with ", " and the unit is appended with no space, so value "5"
        // with unit "V" becomes "5V".
        var parameterValue = string.Join(", ", supplyChainParameter.ValueText) + supplyChainParameter.ValueUnit;
        return StringHelper.ReplaceTabChar(parameterValue);
    }

    public static string GetName(this Parameter supplyChainParameter)
    {
        return StringHelper.ReplaceTabChar(supplyChainParameter.Name);
    }
}
