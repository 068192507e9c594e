/*
 * Adds an attached bool property that ties a LongListSelector's scrolling to
 * LowProfileImageLoader. Turning the property on subscribes to the list's Loaded and Unloaded
 * events. Loaded then hooks the scroll events, and Unloaded unhooks them. While hooked, the start
 * of a scroll calls DeferDownloads and its end calls ResumeDownloads. Turning the property off
 * removes all four handlers. On any element that is not a LongListSelector, the property has no
 * effect.
 */
using Microsoft.Phone.Controls;
using System.Windows;

namespace LanvoRa.TrafficCams.Helpers
{
    public static class ScrollingHelper
    {
        public static readonly DependencyProperty IsImageLoadingDeferredProperty =
            DependencyProperty.RegisterAttached(
                "IsImageLoadingDeferred",
                typeof(bool),
                typeof(ScrollingHelper),
                new PropertyMetadata(IsImageLoadingDeferredPropertyChanged));

        public static bool GetIsImageLoadingDeferred(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsImageLoadingDeferredProperty);
        }

        public static void SetIsImageLoadingDeferred(DependencyObject obj, bool value)
        {
            obj.SetValue(IsImageLoadingDeferredProperty, value);
        }

        /// <summary>
        /// The handlers are static and shared by every list. This callback runs only when the value
        /// actually changes, so setting true twice does not subscribe twice.
        /// </summary>
        private static void IsImageLoadingDeferredPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            LongListSelector element = obj as LongListSelector;
            bool value = (bool)e.NewValue;
            if (element != null)
            {
                if (value)
                {
                    // The scroll handlers are added only from Loaded. A list therefore reacts to
                    // scrolling only while it is loaded.
                    element.Loaded += LongListSelector_Loaded;
                    element.Unloaded += LongListSelector_Unloaded;
                }
                else
                {
                    element.Loaded -= LongListSelector_Loaded;
                    element.Unloaded -= LongListSelector_Unloaded;
                    // These are removed here too, because the list may still be loaded when the
                    // property is turned off. Removing a handler that was never added does
                    // nothing.
                    element.ScrollingStarted -= LongListSelector_ScrollingStarted;
                    element.ScrollingCompleted -= LongListSelector_ScrollingCompleted;
                }
            }
        }

        private static void LongListSelector_Loaded(object sender, RoutedEventArgs e)
        {
            LongListSelector element = (LongListSelector)sender;
            element.ScrollingStarted += LongListSelector_ScrollingStarted;
            element.ScrollingCompleted += LongListSelector_ScrollingCompleted;
        }

        private static void LongListSelector_Unloaded(object sender, RoutedEventArgs e)
        {
            LongListSelector element = (LongListSelector)sender;
            element.ScrollingStarted -= LongListSelector_ScrollingStarted;
            element.ScrollingCompleted -= LongListSelector_ScrollingCompleted;
        }

        private static void LongListSelector_ScrollingStarted(object sender, System.EventArgs e)
        {
            // Called once per scroll start. It is paired with ResumeDownloads when that scroll
            // completes.
            LowProfileImageLoader.DeferDownloads();
        }

        private static void LongListSelector_ScrollingCompleted(object sender, System.EventArgs e)
        {
            LowProfileImageLoader.ResumeDownloads();
        }
    }
}
