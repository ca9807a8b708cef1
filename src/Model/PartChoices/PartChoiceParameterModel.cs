/*
 * Immutable name, value and unit of one part parameter, built by PartChoiceModel.SetPart; the
 * debugger shows only its name.
 */
using System.Diagnostics;

namespace SingleComponentEditor.Model.PartChoices
{
    [DebuggerDisplay("{Name}")]
    internal class PartChoiceParameterModel
    {
        public PartChoiceParameterModel(string name, string value, string unit)
        {
            Name = name;
            Value = value;
            Unit = unit;
        }

        public string Name { get; }
        public string Value { get; }
        public string Unit { get; }
    }
}
