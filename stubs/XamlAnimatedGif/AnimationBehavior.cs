/*
 * Stand-in for the XamlAnimatedGif package, which the package registry here does not serve. It
 * holds only what the dialogs call: the attached SourceUri, which shows the image at that URI as a
 * still picture (no animation) and clears the Image for null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace XamlAnimatedGif
{
    public static class AnimationBehavior
    {
        public static readonly DependencyProperty SourceUriProperty =
            DependencyProperty.RegisterAttached("SourceUri", typeof(Uri), typeof(AnimationBehavior), new PropertyMetadata(null, SourceUriChanged));

        public static Uri GetSourceUri(Image image)
        {
            return (Uri)image.GetValue(SourceUriProperty);
        }

        public static void SetSourceUri(Image image, Uri value)
        {
            image.SetValue(SourceUriProperty, value);
        }

        private static void SourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Image image)
            {
                image.Source = e.NewValue is Uri uri ? new BitmapImage(uri) : null;
            }
        }
    }
}
