/*
 * Loads the thumbnails of long lists without holding up their scrolling. An Image's attached
 * UriSource becomes its source at once, unless downloads are deferred (ScrollingHelper defers them
 * while a list scrolls): then the image waits, and gets its source when downloads resume.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LanvoRa.TrafficCams.Helpers
{
    public static class LowProfileImageLoader
    {
        private static readonly List<Image> _deferredImages = new List<Image>();
        private static bool _isDeferringDownloads;

        public static readonly DependencyProperty UriSourceProperty =
            DependencyProperty.RegisterAttached(
                "UriSource",
                typeof(Uri),
                typeof(LowProfileImageLoader),
                new PropertyMetadata(UriSourcePropertyChanged));

        public static Uri GetUriSource(Image obj)
        {
            return (Uri)obj.GetValue(UriSourceProperty);
        }

        public static void SetUriSource(Image obj, Uri value)
        {
            obj.SetValue(UriSourceProperty, value);
        }

        public static void DeferDownloads()
        {
            _isDeferringDownloads = true;
        }

        public static void ResumeDownloads()
        {
            _isDeferringDownloads = false;

            foreach (Image image in _deferredImages)
            {
                Load(image);
            }
            _deferredImages.Clear();
        }

        private static void UriSourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)obj;
            if (!_isDeferringDownloads)
            {
                Load(image);
            }
            else if (!_deferredImages.Contains(image))
            {
                _deferredImages.Add(image);
            }
        }

        private static void Load(Image image)
        {
            Uri uri = GetUriSource(image);
            image.Source = uri != null ? new BitmapImage(uri) { CreateOptions = BitmapCreateOptions.BackgroundCreation } : null;
        }
    }
}
