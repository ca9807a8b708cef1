/*
 * Translates between GUID strings and ParamType values using two separate tables: one for the
 * fourteen value types from Text to Time, and one for the two library content types SCHLIB and
 * PCBLIB. Each table is written twice, as a pair of switch methods that hold the same GUID for
 * each value, so converting a value to its GUID and back gives the original value. The methods
 * keep no state and do not depend on each other, and any input outside a table raises a plain
 * Exception.
 */
using Altium;
using System;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class ParameterTypeHelper
    {
        /// <summary>
        /// The string is matched exactly and case-sensitively, so a lower-case GUID, one wrapped in
        /// braces or one with extra spaces falls to the default and throws; a null string also
        /// lands in the default.
        /// </summary>
        public static ParamType ParameterTypeGUIDToParamType(string paramTypeGUID)
        {
            switch (paramTypeGUID)
            {
                case "4884412E-AAD1-4E69-922A-23C1C75250B1":
                    return ParamType.Text;
                case "28379228-D94F-4F3B-8038-3FE85C36E292":
                    return ParamType.Voltage;
                case "BC2897DA-2143-4E76-8318-50A159276C56":
                    return ParamType.Current;
                case "B90F0DAE-B695-41F5-BCB0-0DE5F75C9E50":
                    return ParamType.Resistance;
                case "0629FA77-BB3E-4045-91F0-CC1164D3D0AA":
                    return ParamType.Capacitance;
                case "DDF49AC0-734C-4C3E-82A9-0D5109AF02FB":
                    return ParamType.Inductance;
                case "A40E567D-1324-4823-8379-FB7E896E18B9":
                    return ParamType.Power;
                case "F4CAEC49-EE33-46C9-AF4A-260721F7AA26":
                    return ParamType.Frequency;
                case "AB1C0C5E-0234-4A88-9ADD-184638343C79":
                    return ParamType.Temperature;
                case "5A9430B6-0CEE-4421-9B4D-C4D85138E548":
                    return ParamType.Decibels;
                case "935791AE-95D8-4D5E-B810-E9B66A56E5A5":
                    return ParamType.Percent;
                case "B0C104C5-1A99-4DE5-A539-D5FC817D4B3E":
                    return ParamType.Length;
                case "53176ED9-426D-47B6-A321-17B6CBE8A274":
                    return ParamType.Mass;
                case "9235072D-7541-4D79-BF65-C15ECBB62700":
                    return ParamType.Time;
                // Content-type GUIDs such as those for SCHLIB and PCBLIB are not in this table and
                // also throw here; ContentTypeGUIDToParamType is the lookup that accepts them.
                default :
            throw new Exception("Unsupported Parameter Type");
            }
        }

        /// <summary>
        /// Inverse of ParameterTypeGUIDToParamType: it returns the upper-case, hyphenated form that
        /// the reverse lookup accepts, so its output can be passed straight back.
        /// </summary>
        public static string ParamTypeToParameterTypeGUID(ParamType paramType)
        {

            switch (paramType)
            {
                case ParamType.Text:
                    return "4884412E-AAD1-4E69-922A-23C1C75250B1";
                case ParamType.Voltage:
                    return "28379228-D94F-4F3B-8038-3FE85C36E292";
                case ParamType.Current:
                    return "BC2897DA-2143-4E76-8318-50A159276C56";
                case ParamType.Resistance:
                    return "B90F0DAE-B695-41F5-BCB0-0DE5F75C9E50";
                case ParamType.Capacitance:
                    return "0629FA77-BB3E-4045-91F0-CC1164D3D0AA";
                case ParamType.Inductance:
                    return "DDF49AC0-734C-4C3E-82A9-0D5109AF02FB";
                case ParamType.Power:
                    return "A40E567D-1324-4823-8379-FB7E896E18B9";
                case ParamType.Frequency:
                    return "F4CAEC49-EE33-46C9-AF4A-260721F7AA26";
                case ParamType.Temperature:
                    return "AB1C0C5E-0234-4A88-9ADD-184638343C79";
                case ParamType.Decibels:
                    return "5A9430B6-0CEE-4421-9B4D-C4D85138E548";
                case ParamType.Percent:
                    return "935791AE-95D8-4D5E-B810-E9B66A56E5A5";
                case ParamType.Length:
                    return "B0C104C5-1A99-4DE5-A539-D5FC817D4B3E";
                case ParamType.Mass:
                    return "53176ED9-426D-47B6-A321-17B6CBE8A274";
                case ParamType.Time:
                    return "9235072D-7541-4D79-BF65-C15ECBB62700";
                // SCHLIB, PCBLIB and ComponentType have no parameter-type GUID and end here, as
                // does any integer cast to ParamType that is not a declared member.
                default:
                    throw new Exception("Unsupported Parameter Type");
            }
        }

        /// <summary>
        /// Covers only the two library content types with the same exact, case-sensitive matching,
        /// so any other string throws, including a valid parameter-type GUID.
        /// </summary>
        public static ParamType ContentTypeGUIDToParamType(string contentTypeGUID)
        {
            switch (contentTypeGUID)
            {
                case "CB09A478-E317-11DF-B822-12313F0024A2":
                    return ParamType.PCBLIB;
                case "CB22DA24-E317-11DF-B822-12313F0024A2":
                    return ParamType.SCHLIB;
                default:
                    throw new Exception("Unsupported Content Type");
            }
        }

        /// <summary>
        /// Mirror of ContentTypeGUIDToParamType, returning the same GUID for SCHLIB and for PCBLIB,
        /// so the two calls round-trip.
        /// </summary>
        public static string ParamTypeToContnetTypeGUID(ParamType paramType)
        {
            switch (paramType)
            {
                case ParamType.SCHLIB:
                    return "CB22DA24-E317-11DF-B822-12313F0024A2";
                case ParamType.PCBLIB:
                    return "CB09A478-E317-11DF-B822-12313F0024A2";
                // Every unit type and ComponentType fall through to this branch.
                default:
                    throw new Exception("Unsupported Content Type");
            }
        }
    }
}
