/*
 * Searches a tree depth-first for the first node that matches a predicate, getting each node's
 * children from a caller-supplied function.
 */
using System;
using System.Collections.Generic;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class TreeHelper
    {
        public static T FirstOrDefault<T>(this IEnumerable<T> tree, Func<T, IEnumerable<T>> getChildren, Predicate<T> predicate)
        {
            // Roots are pushed in order, so the last root is tested first: with roots A and B, B
            // and its whole subtree come before A.
            Stack<T> stack = new Stack<T>();
            foreach (var node in tree)
            {
                stack.Push(node);
            }
            while (stack.Count != 0)
            {
                var node = stack.Pop();
                if (predicate(node))
                {
                    return node;
                }
                var children = getChildren(node);
                // A node whose children function returns null is treated as a leaf.
                if (children is not null)
                {
                    foreach (var child in children)
                    {
                        stack.Push(child);
                    }
                }
            }

            // If no node matches, including when the tree is empty, the result is default(T).
            return default;
        }
    }
}
