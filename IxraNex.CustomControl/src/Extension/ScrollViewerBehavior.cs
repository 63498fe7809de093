/*
 * Adds attached HorizontalOffset and VerticalOffset properties that scroll a ScrollViewer whenever
 * the bound value changes. The data flow is one-way. Setting the property scrolls the viewer, but
 * nothing here writes the viewer's scroll position back into the property. On elements that are
 * not ScrollViewers the value is stored and nothing happens.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxraNex.CustomControl.Extension
{
    // provides an attached properties "HorizontalOffset" and
    // "VerticalOffset" to expose the scroll position of a ScrollViewer
    // so that is can be data bound to a view model
    public static class ScrollViewerBehavior
    {
        /// <summary>
        /// The default is 0.0, and the change callback fires only when the value actually changes.
        /// If the property is already 50 and the user scrolls away, setting 50 again does not
        /// scroll back.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached(
                "HorizontalOffset",
                typeof(double),
                typeof(ScrollViewerBehavior),
                new UIPropertyMetadata(0.0, OnHorizontalOffsetChanged));

        public static void SetHorizontalOffset(FrameworkElement target, double value)
        {
            target.SetValue(HorizontalOffsetProperty, value);
        }

        public static double GetHorizontalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(HorizontalOffsetProperty);
        }

        private static void OnHorizontalOffsetChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            // Any other element type is ignored, so attaching the property to a wrapper instead of
            // the ScrollViewer itself has no effect.
            var scrollViewer = target as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
            }
        }

        /// <summary>
        /// Mirrors HorizontalOffsetProperty, with the same default and the same rule of only firing
        /// on an actual change.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
         DependencyProperty.RegisterAttached(
             "VerticalOffset",
             typeof(double),
             typeof(ScrollViewerBehavior),
             new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));

        public static void SetVerticalOffset(FrameworkElement target, double value)
        {
            target.SetValue(VerticalOffsetProperty, value);
        }

        public static double GetVerticalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(VerticalOffsetProperty);
        }

        private static void OnVerticalOffsetChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = target as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        }
    }
}
