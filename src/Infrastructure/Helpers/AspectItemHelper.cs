using System.Collections.Generic;
using SingleComponentEditor.Infrastructure.Interfaces;

namespace SingleComponentEditor.Infrastructure.Helpers;

public static class AspectItemHelper
{
    /// <summary>
    /// Gets a value indicating whether all checked property in the items list
    /// has the same value in boolean: True/False.
    /// Returns null when there is a combination of True/False checked value in items collection
    /// </summary>
    /// <param name="items">The items.</param>
    /// <returns></returns>
    public static bool? GetThreeStateValue(this IEnumerable<IAspectItemBase> items)
    {
        bool? cacheValue = null;
        foreach (var aspect in items)
        {
            if (cacheValue == null)
            {
                cacheValue = aspect.IsChecked;
            }

            // The first item always equals itself, so only a later item that differs can return
            // null.
            if (cacheValue != aspect.IsChecked)
            {
                return null;
            }
        }

        // An empty sequence gives false, not null.
        return cacheValue ?? false;
    }
}
