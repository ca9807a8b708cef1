// Stand-in for DevExpress.Mvvm.DataAnnotations ([Command] on view model methods) and DevExpress.Mvvm.Native (collection helpers).
using System;
using System.Collections.Generic;

namespace DevExpress.Mvvm.DataAnnotations
{
    /// <summary>
    /// Carries no settings here, unlike DevExpress's attribute, which can set a command name and a
    /// CanExecute method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class LinqExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static int IndexOf<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
