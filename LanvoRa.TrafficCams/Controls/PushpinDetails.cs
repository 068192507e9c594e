/*
 * The callout that MapPushpinLayer shows over a pushpin: the place's title and subtitle, read
 * through binding paths from the pushpin's place, in a box above the pushpin with an optional arrow
 * pointing down to it. It covers the whole layer but only the box takes taps, and a tap on the box
 * raises Click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LanvoRa.TrafficCams.Controls
{
    public class PushpinDetails : Canvas
    {
        private const double ArrowSize = 12;

        private readonly Border _box;
        private readonly Polygon _arrow;

        public event EventHandler Click;

        public FrameworkElement Pushpin { get; private set; }

        public PushpinDetails(FrameworkElement pushpin, string titleBindingPath, string subtitleBindingPath, bool showArrow)
        {
            Pushpin = pushpin;
            DataContext = pushpin.DataContext;

            TextBlock title = new TextBlock { TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["PhoneTextNormalStyle"] };
            title.SetBinding(TextBlock.TextProperty, new Binding(titleBindingPath));
            TextBlock subtitle = new TextBlock { TextWrapping = TextWrapping.Wrap, Style = (Style)Application.Current.Resources["PhoneTextSmallStyle"] };
            subtitle.SetBinding(TextBlock.TextProperty, new Binding(subtitleBindingPath));

            StackPanel panel = new StackPanel();
            panel.Children.Add(title);
            panel.Children.Add(subtitle);

            Brush background = (Brush)Application.Current.Resources["PhoneChromeBrush"];
            _box = new Border { Child = panel, Background = background, MaxWidth = 320, Padding = new Thickness(0, 6, 0, 6) };
            _box.MouseLeftButtonUp += Box_MouseLeftButtonUp;
            Children.Add(_box);

            if (showArrow)
            {
                _arrow = new Polygon { Fill = background, Points = new PointCollection { new Point(0, 0), new Point(ArrowSize, 0), new Point(ArrowSize / 2, ArrowSize) } };
                Children.Add(_arrow);
            }
        }

        /// <summary>
        /// Places the box above the pushpin's bounds, within the layer's width.
        /// </summary>
        public void UpdatePosition(Rect bounds)
        {
            _box.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size size = _box.DesiredSize;
            double center = bounds.Left + (bounds.Width / 2);
            double arrowHeight = _arrow != null ? ArrowSize : 0;

            SetLeft(_box, Math.Max(0, Math.Min(center - (size.Width / 2), Width - size.Width)));
            SetTop(_box, bounds.Top - arrowHeight - size.Height);

            if (_arrow != null)
            {
                SetLeft(_arrow, center - (ArrowSize / 2));
                SetTop(_arrow, bounds.Top - ArrowSize);
            }
        }

        private void Box_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            EventHandler handler = Click;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
