/*
 * Returns an enum value's Description attribute text, or its name when it has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class EnumExtensions
    {
        public static string GetDescriptionFromEnumValue(this Enum value)
        {
            // For a combined flags value or an undefined number, GetField finds no field, so the
            // value's ToString is returned.
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
