/*
 * Orders parameter rows for the import list. Name comes first, then Description, then parametric
 * rows, then external rows, then the rest. Rows with equal weight are sorted ordinally by Name,
 * then by MappedName.
 */
using System;
using System.Collections.Generic;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
    class ImportingParametersComparer : IComparer<ParameterItemViewModel>
    {
        public int Compare(ParameterItemViewModel x, ParameterItemViewModel y)
        {

            // The same instance, including two nulls, compares equal without reading properties.
            if (ReferenceEquals(x, y))
                return 0;

            int xSortWeight = GetWeight(x);
            int ySortWeight = GetWeight(y);

            if (xSortWeight == ySortWeight)
            {
                // Ordinal comparison is case-sensitive, so "a" sorts after "Z".
                var res = String.Compare(x.Name, y.Name, StringComparison.Ordinal);
                if (res == 0)
                    res = String.Compare(x.MappedName, y.MappedName, StringComparison.Ordinal);
                return res;
            }

            return xSortWeight.CompareTo(ySortWeight);
        }


        /// <summary>
        /// For example, parametric "Voltage" weighs 2 and external "Color" weighs 3, so Voltage
        /// sorts first despite the alphabet.
        /// </summary>
        public static int GetWeight(ParameterItemViewModel item)
        {
            if (item.Name == "Name")
                return 0;
            if (item.Name == "Description")
                return 1;
            if (item.IsParametric)
                return 2;
            if (item.IsExternal)
                return 3;
            return 4;
        }
    }
}
