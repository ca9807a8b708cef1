/*
 * Lists the kinds of value a parameter can hold, plus the two library content types and
 * ComponentType, each tagged with a Description text meant for display.
 */
using System.ComponentModel;

namespace SingleComponentEditor.Infrastructure
{
    /// <summary>
    ///     Represents parameter types.
    /// </summary>
    public enum ParamType
    {
        [Description("Text")]
        Text, 
        [Description("Volt(V)")]
        Voltage,
        [Description("Ampere(A)")]
        Current,
        [Description("Ohm")]
        Resistance,
        [Description("Farad(F)")]
        Capacitance,
        [Description("Henry(H)")]
        Inductance,
        [Description("Watts(W)")]
        Power,
        [Description("Hertz(Hz)")]
        Frequency,
        [Description("Celsius(C)")]
        Temperature,
        [Description("Decibel(dB)")]
        Decibels,
        [Description("Percent(%)")]
        Percent,
        [Description("Metre(m)")]
        Length,
        [Description("Gram(g)")]
        Mass,
        [Description("Second(s)")]
        Time,
        /// <summary>
        /// SCHLIB and PCBLIB are handled by the content-type GUID methods rather than the
        /// parameter-type ones, and ComponentType has no GUID in either table.
        /// </summary>
        [Description("SCHLIB")]
        SCHLIB,
        [Description("PCBLIB")]
        PCBLIB,
        [Description("ComponentType")]
        ComponentType
    }
}
