// Stand-in for the host SDK's EDMS parameter types (DXP.EDMS): parameter type enum and GUID conversions,
// dictionary definition checks, and the vault-side dictionary and value-convertor interfaces.
using System;
using System.Collections.Generic;
using System.Linq;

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

        // Dictionary parameters are not supported by the vault stand-in ("DictionariesSupport" is not a feature).
        public static bool IsDictionaryParameterDefinition(string parameterType, string definitionType, string definitionGuid) => false;

        public static bool IsExtendedSimpleTypeParameterDefinition(string parameterType, string definitionType, string definitionGuid) => false;
    }
}
