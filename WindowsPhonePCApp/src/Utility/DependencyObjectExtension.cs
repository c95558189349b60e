/*
 * Extension methods that walk the WPF logical tree. They yield matching elements of a given type
 * downward depth-first or upward through parents, and find a named element below a given node.
 * Because the walkers are iterators, they do nothing until enumerated, and their argument checks
 * also run only on the first MoveNext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WindowsPhonePCApp.Utility
{
    public static class DependencyObjectExtension
    {
        /// <summary>
        /// Pre-order depth-first: a node comes before its children, and each child subtree is
        /// finished before its next sibling.
        /// </summary>
        public static IEnumerable<T> FindLogicalDescendants<T>(this DependencyObject dependencyObject, bool includeSelf)
            where T : DependencyObject
        {
            Argument.Check(() => dependencyObject).IsNotNull();
            if (includeSelf && dependencyObject is T)
            {
                yield return (T)dependencyObject;
            }

            foreach (var child in LogicalTreeHelper.GetChildren(dependencyObject))
            {
                var childAsDependencyObject = child as DependencyObject;
                // Logical children can be plain objects such as string content, and those cannot
                // be walked further.
                if (childAsDependencyObject == null)
                {
                    continue;
                }

                // Passing true makes every child that matches T appear in the results, not just
                // deeper nodes.
                foreach (var descendant in childAsDependencyObject.FindLogicalDescendants<T>(true))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Yields matches nearest first, ending at the tree root where GetParent returns null.
        /// </summary>
        public static IEnumerable<T> FindLogicalAncestors<T>(this DependencyObject dependencyObject, bool includeSelf)
            where T : DependencyObject
        {
            Argument.Check(() => dependencyObject).IsNotNull();
            if (includeSelf && dependencyObject is T)
            {
                yield return (T)dependencyObject;
            }

            while ((dependencyObject = LogicalTreeHelper.GetParent(dependencyObject)) != null)
            {
                if (dependencyObject is T)
                {
                    yield return (T)dependencyObject;
                }
            }
        }

        public static T FindFrameworkElementByName<T>(this DependencyObject dependencyObject, string name)
            where T : FrameworkElement
        {
            Argument.Check(() => dependencyObject).IsNotNull();
            Argument.Check(() => name).IsNotNullOrEmpty();

            // Name comparison is an exact, case-sensitive string match. The first match in
            // pre-order wins, and null is returned when nothing matches.
            return dependencyObject.FindLogicalDescendants<T>(true).FirstOrDefault(x => x.Name.Equals(name));
        }
    }
}
