// Stand-in for the visual-tree extension of the WPF docking library that
// ViewModels/ProjectControlModel.cs calls as controlToUpdate.FindVisualChildren<Control>().
namespace Xceed.Wpf.AvalonDock.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Extension methods on the visual tree.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Walks the visual tree below <paramref name="depObj"/> depth first and returns every
        /// element of type <typeparamref name="T"/>; the start element itself is not included.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
            {
                yield break;
            }

            int count = VisualTreeHelper.GetChildrenCount(depObj);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                T match = child as T;
                if (match != null)
                {
                    yield return match;
                }

                foreach (T descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
