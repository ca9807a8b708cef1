// Stand-in for the host SDK's EDMS parameter types (DXP.EDMS): parameter type enum, GUID and unit conversions,
// dictionary definition checks, and the value convertor between display values ("4.7k", "10uF") and real values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DXP.EDMS
{
    public enum ParamType
    {
        Unknown, String, Voltage, Current, Resistance, Capacitance, Inductance, Power, Frequency, Temperature, Decibels, Percent, Length, Mass, Time
    }

    public static class EDMSUtils
    {
        private static readonly Dictionary<ParamType, string> Guids = new Dictionary<ParamType, string>
        {
            [ParamType.String] = "4884412E-AAD1-4E69-922A-23C1C75250B1", [ParamType.Voltage] = "28379228-D94F-4F3B-8038-3FE85C36E292",
            [ParamType.Current] = "BC2897DA-2143-4E76-8318-50A159276C56", [ParamType.Resistance] = "B90F0DAE-B695-41F5-BCB0-0DE5F75C9E50",
            [ParamType.Capacitance] = "0629FA77-BB3E-4045-91F0-CC1164D3D0AA", [ParamType.Inductance] = "DDF49AC0-734C-4C3E-82A9-0D5109AF02FB",
            [ParamType.Power] = "A40E567D-1324-4823-8379-FB7E896E18B9", [ParamType.Frequency] = "F4CAEC49-EE33-46C9-AF4A-260721F7AA26",
            [ParamType.Temperature] = "AB1C0C5E-0234-4A88-9ADD-184638343C79", [ParamType.Decibels] = "5A9430B6-0CEE-4421-9B4D-C4D85138E548",
            [ParamType.Percent] = "935791AE-95D8-4D5E-B810-E9B66A56E5A5", [ParamType.Length] = "B0C104C5-1A99-4DE5-A539-D5FC817D4B3E",
            [ParamType.Mass] = "53176ED9-426D-47B6-A321-17B6CBE8A274", [ParamType.Time] = "9235072D-7541-4D79-BF65-C15ECBB62700"
        };

        public static ParamType ParameterTypeGuidToType(string guid) =>
            string.IsNullOrEmpty(guid) ? ParamType.String : Guids.FirstOrDefault(p => DXP.VaultServer.Same(p.Value, guid)).Key;

        public static string ParameterTypeToTypeGuid(ParamType type) => Guids.TryGetValue(type, out var guid) ? guid : string.Empty;

        internal static readonly Dictionary<ParamType, string> Units = new Dictionary<ParamType, string>
        {
            [ParamType.Voltage] = "V", [ParamType.Current] = "A", [ParamType.Resistance] = "Ω", [ParamType.Capacitance] = "F",
            [ParamType.Inductance] = "H", [ParamType.Power] = "W", [ParamType.Frequency] = "Hz", [ParamType.Temperature] = "°C",
            [ParamType.Decibels] = "dB", [ParamType.Percent] = "%", [ParamType.Length] = "m", [ParamType.Mass] = "g", [ParamType.Time] = "s"
        };

        public static string ParameterTypeToUnitName(ParamType type) => type == ParamType.String ? "text" : type + (Units.TryGetValue(type, out var unit) ? " (" + unit + ")" : string.Empty);

        // Dictionary parameters are not supported by the vault stand-in ("DictionariesSupport" is not a feature).
        public static bool IsDictionaryParameterDefinition(string parameterType, string definitionType, string definitionGuid) => false;

        public static bool IsExtendedSimpleTypeParameterDefinition(string parameterType, string definitionType, string definitionGuid) => false;
    }

    public interface IParameterValueConvertorFactory
    {
        bool TryParseDisplayValue(string displayValue, string typeGuid, ref double realValue);
        bool TryParseRealValue(double realValue, string typeGuid, ref string displayValue);
    }

    // Display values carry an SI prefix and may end with the unit: "4.7k", "10uF", "3.3 V".
    public class ParameterValueConvertor : IParameterValueConvertorFactory
    {
        private const string Prefixes = "pnumkMG";
        private static readonly int[] Exponents = { -12, -9, -6, -3, 3, 6, 9 };

        public bool TryParseDisplayValue(string displayValue, string typeGuid, ref double realValue)
        {
            var type = EDMSUtils.ParameterTypeGuidToType(typeGuid);
            var text = (displayValue ?? string.Empty).Trim();
            if (EDMSUtils.Units.TryGetValue(type, out var unit) && text.EndsWith(unit, StringComparison.Ordinal)) text = text.Substring(0, text.Length - unit.Length).TrimEnd();
            var m = Regex.Match(text.Replace('µ', 'u'), @"^([-+]?\d*\.?\d+(?:[eE][-+]?\d+)?)\s*([pnumkMG]?)$");
            if (!m.Success) return false;
            var value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            realValue = m.Groups[2].Value.Length == 0 ? value : value * Math.Pow(10, Exponents[Prefixes.IndexOf(m.Groups[2].Value[0])]);
            return true;
        }

        public bool TryParseRealValue(double realValue, string typeGuid, ref string displayValue)
        {
            if (double.IsNaN(realValue) || double.IsInfinity(realValue)) return false;
            EDMSUtils.Units.TryGetValue(EDMSUtils.ParameterTypeGuidToType(typeGuid), out var unit);
            var prefix = string.Empty;
            var value = realValue;
            for (var i = Exponents.Length - 1; i >= 0 && realValue != 0; i--)
            {
                if (Math.Abs(realValue) >= Math.Pow(10, Exponents[i]) && (Exponents[i] > 0 || Math.Abs(realValue) < 1))
                {
                    prefix = Prefixes[i].ToString();
                    value = realValue / Math.Pow(10, Exponents[i]);
                    break;
                }
            }
            displayValue = value.ToString("0.###", CultureInfo.InvariantCulture) + prefix + unit;
            return true;
        }
    }
}
