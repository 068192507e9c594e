/*
 * Draws one filled Rectangle for each IPlace item in Places on a Canvas and keeps each one over
 * its geographic spot on Map by moving it with a TranslateTransform. Each pushpin caches its map
 * logical point as an attached property, so each map view-change frame only reruns the
 * logical-to-viewport conversion, while a place's Location change recomputes the logical point.
 * Listening to the map, the Places collection and each place starts in Loaded and stops in
 * Unloaded. Changes to Map or Places rebuild the pushpins only while the layer is loaded. Taps on
 * pushpins and on the single details popup are raised again as PushpinClick and
 * PushpinDetailsClick.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Core;

namespace LanvoRa.TrafficCams.Controls
{
    /// <summary>
    /// Provides a Canvas upon which pushpins for a Map can be displayed.
    /// </summary>
    public class MapPushpinLayer : Canvas
    {
        #region Fields

        /// <summary>
        /// The details popup now shown, or null; it sits in Children after all pushpins, which is
        /// why PushpinCount can clamp insertions.
        /// </summary>
        private PushpinDetails _pushpinDetails;

        #endregion // Fields

        #region Events

        /// <summary>
        /// Raised with the tapped pushpin's place; the tap is marked handled whether or not anyone
        /// subscribes.
        /// </summary>
        public event EventHandler<PushpinEventArgs> PushpinClick;
        /// <summary>
        /// Raised when the details popup is clicked, passing the popup's DataContext as the place.
        /// </summary>
        public event EventHandler<PushpinEventArgs> PushpinDetailsClick;

        #endregion // Events

        #region Properties

        #region Map - DependencyProperty

        public static readonly DependencyProperty MapProperty =
            DependencyProperty.Register("Map", typeof(MapCore), typeof(MapPushpinLayer), new PropertyMetadata(MapPropertyChanged));

        public MapCore Map
        {
            get { return (MapCore)GetValue(MapProperty); }
            set { SetValue(MapProperty, value); }
        }

        /// <summary>
        /// Forwards to MapChanged, which ignores the change until the layer is loaded; Loaded then
        /// uses whatever Map holds at that time.
        /// </summary>
        private static void MapPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((MapPushpinLayer)obj).MapChanged((MapCore)e.OldValue, (MapCore)e.NewValue);
        }

        #endregion // Map

        #region Places - DependencyProperty

        public static readonly DependencyProperty PlacesProperty =
                DependencyProperty.Register("Places", typeof(System.Collections.IEnumerable), typeof(MapPushpinLayer), new PropertyMetadata(PlacesPropertyChanged));

        public System.Collections.IEnumerable Places
        {
            get { return (System.Collections.IEnumerable)GetValue(PlacesProperty); }
            set { SetValue(PlacesProperty, value); }
        }

        /// <summary>
        /// Forwards to PlacesChanged, which likewise does nothing before Loaded.
        /// </summary>
        private static void PlacesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((MapPushpinLayer)obj).PlacesChanged((System.Collections.IEnumerable)e.OldValue, (System.Collections.IEnumerable)e.NewValue);
        }

        #endregion // Places

        #region PushpinFill

        /// <summary>
        /// Read only when a pushpin is created, so changing it later does not recolor existing
        /// pushpins.
        /// </summary>
        public Brush EnabledPushpinFill
        {
            get;
            set;
        }

        public Brush DisabledPushpinFill
        {
            get;
            set;
        }

        #endregion // PushpinFill

        #region PushpinSize

        /// <summary>
        /// Width and height given to each new pushpin rectangle; read only at creation.
        /// </summary>
        public Size PushpinSize
        {
            get;
            set;
        }

        #endregion // PushpinSize

        #region PushpinOrigin

        /// <summary>
        /// Point inside the pushpin, in its own pixels, that is placed on the location; e.g. size
        /// 20x30 with origin (10,30) puts the bottom centre on the spot.
        /// </summary>
        public Point PushpinOrigin
        {
            get;
            set;
        }

        #endregion // PushpinOrigin

        #region IsLoaded

        /// <summary>
        /// Makes Loaded and Unloaded handling run once each and gates every rebuild and
        /// subscription.
        /// </summary>
        private bool IsLoaded
        {
            get;
            set;
        }

        #endregion // IsLoaded

        #region PushpinCount

        /// <summary>
        /// Number of pushpin rectangles at the start of Children, used to clamp insertion indexes
        /// so pushpins stay in collection order before the popup.
        /// </summary>
        private int PushpinCount
        {
            get;
            set;
        }

        #endregion // PushpinCount

        #endregion // Properties

        #region Attached Properties

        #region LogicalPoint - Readonly

        /// <summary>
        /// Cached map logical point of a pushpin; it stays (-1,-1) unless Map's mode is a
        /// FlatMapMode when the pushpin is added or moved.
        /// </summary>
        private static readonly DependencyProperty LogicalPointProperty =
                DependencyProperty.RegisterAttached("LogicalPoint", typeof(Point), typeof(MapPushpinLayer), new PropertyMetadata(new Point(-1, -1)));

        private static Point GetLogicalPoint(DependencyObject obj)
        {
            return (Point)obj.GetValue(LogicalPointProperty);
        }

        private static void SetLogicalPoint(DependencyObject obj, Point value)
        {
            obj.SetValue(LogicalPointProperty, value);
        }

        #endregion // LogicalPoint

        #endregion // Attached Properties

        #region Methods

        #region Constructor

        public MapPushpinLayer()
        {
            Loaded += MapPushpinLayer_Loaded;
            Unloaded += MapPushpinLayer_Unloaded;
        }

        #endregion // Constructor

        #region ShowPushpinDetails()

        /// <summary>
        /// Finds the pushpin whose DataContext is this place by reference and overlays a
        /// PushpinDetails placed from that pushpin's bounds; if no pushpin matches, the earlier
        /// popup is still hidden and nothing is shown.
        /// </summary>
        public void ShowPushpinDetails(IPlace place, string titleBindingPath, string subtitleBindingPath, bool showArrow)
        {
            HidePushpinDetails();

            FrameworkElement element = Children.OfType<FrameworkElement>().FirstOrDefault(p => p.DataContext == place);
            if (element != null)
            {
                _pushpinDetails = new PushpinDetails(element, titleBindingPath, subtitleBindingPath, showArrow);
                // The popup spans the whole layer so it can be placed anywhere within it.
                _pushpinDetails.Width = ActualWidth;
                _pushpinDetails.Height = ActualHeight;

                _pushpinDetails.Click += PushpinDetails_Click;

                Children.Add(_pushpinDetails);

                // The pushpin's own bounds mapped into layer coordinates, which include its
                // TranslateTransform offset.
                Rect bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
                bounds = element.TransformToVisual(this).TransformBounds(bounds);
                _pushpinDetails.UpdatePosition(bounds);
            }
        }

        #endregion // ShowPushpinDetails()

        #region HidePushpinDetails()

        public void HidePushpinDetails()
        {
            if (_pushpinDetails != null)
            {
                // Unhooked before removal so the detached popup can no longer raise
                // PushpinDetailsClick.
                _pushpinDetails.Click -= PushpinDetails_Click;
                Children.Remove(_pushpinDetails);

                _pushpinDetails = null;
            }
        }

        #endregion // HidePushpinDetails()

        #region MapPushpinLayer_Loaded()

        private void MapPushpinLayer_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag lets a repeated Loaded do nothing instead of subscribing a second time.
            if (!IsLoaded)
            {
                IsLoaded = true;

                // Rebuilds from the current Places because Map and Places changes made while
                // unloaded were ignored.
                ClearPushpins();
                AddPushpins(0, Places);
                StartListeningToMap(Map);
                StartListeningToPlaces(Places);
            }
        }

        #endregion // MapPushpinLayer_Loaded()

        #region MapPushpinLayer_Unloaded()

        private void MapPushpinLayer_Unloaded(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                IsLoaded = false;

                // Map and Places keep their values, so a later Loaded rebuilds from them.
                StopListeningToMap(Map);
                StopListeningToPlaces(Places);
                ClearPushpins();
            }
        }

        #endregion // MapPushpinLayer_Unloaded()

        #region MapChanged()

        /// <summary>
        /// Only the map subscription and positions are rebuilt; AddPushpins reads Map, which
        /// already holds newMap, and the Places subscription is untouched.
        /// </summary>
        private void MapChanged(MapCore oldMap, MapCore newMap)
        {
            if (IsLoaded)
            {
                StopListeningToMap(oldMap);
                ClearPushpins();
                AddPushpins(0, Places);
                StartListeningToMap(newMap);
            }
        }

        #endregion // MapChanged()

        #region StartListeningToMap()

        private void StartListeningToMap(MapCore map)
        {
            if (map != null)
            {
                map.ViewChangeOnFrame += Map_ViewChangeOnFrame;
            }
        }

        #endregion // StartListeningToMap()

        #region StopListeningToMap()

        private void StopListeningToMap(MapCore map)
        {
            if (map != null)
            {
                map.ViewChangeOnFrame -= Map_ViewChangeOnFrame;
            }
        }

        #endregion // StopListeningToMap()

        #region Map_ViewChangeOnFrame()

        /// <summary>
        /// Runs on each frame of a map view change: repositions every pushpin, then moves the popup
        /// with its pushpin or hides it once the pushpin is wholly outside the layer.
        /// </summary>
        private void Map_ViewChangeOnFrame(object sender, MapEventArgs e)
        {
            if (IsLoaded)
            {
                UpdatePushpinLocations();

                if (_pushpinDetails != null)
                {
                    FrameworkElement element = _pushpinDetails.Pushpin;

                    Rect bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
                    bounds = element.TransformToVisual(this).TransformBounds(bounds);

                    Rect clippedBounds = bounds;
                    // E.g. pushpin bounds x -30 to -10 against layer 0 to 480 give an empty
                    // intersection, so the popup is hidden.
                    clippedBounds.Intersect(new Rect(0, 0, ActualWidth, ActualHeight));

                    if (clippedBounds.IsEmpty)
                    {
                        HidePushpinDetails();
                    }
                    else
                    {
                        _pushpinDetails.UpdatePosition(bounds);
                    }
                }
            }
        }

        #endregion // Map_ViewChangeOnFrame()

        #region PlacesChanged()

        /// <summary>
        /// Moves the collection subscription from the old value to the new one and rebuilds all
        /// pushpins from newPlaces.
        /// </summary>
        private void PlacesChanged(System.Collections.IEnumerable oldPlaces, System.Collections.IEnumerable newPlaces)
        {
            if (IsLoaded)
            {
                StopListeningToPlaces(oldPlaces);
                ClearPushpins();
                AddPushpins(0, newPlaces);
                StartListeningToPlaces(newPlaces);
            }
        }

        #endregion // PlacesChanged()

        #region StartListeningToPlaces()

        private void StartListeningToPlaces(System.Collections.IEnumerable places)
        {
            // A plain IEnumerable is not observed, so later edits to it show only after Places is
            // set again or the layer reloads.
            INotifyCollectionChanged notifyCollectionChanged = places as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged += Places_CollectionChanged;
            }
        }

        #endregion // StartListeningToPlaces()

        #region StopListeningToPlaces()

        private void StopListeningToPlaces(System.Collections.IEnumerable places)
        {
            INotifyCollectionChanged notifyCollectionChanged = places as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged -= Places_CollectionChanged;
            }
        }

        #endregion // StopListeningToPlaces()

        #region Places_CollectionChanged()

        private void Places_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Actions other than these four leave the pushpins unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Pushpins occupy Children in collection order, so the collection index is
                    // used directly as the Children index; AddPushpin clamps a -1 index to 0.
                    AddPushpins(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Old items are matched by reference before the new ones are inserted at the
                    // same index.
                    RemovePushpins(e.OldItems);
                    AddPushpins(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemovePushpins(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no items, so the whole Places value is read again.
                    ClearPushpins();
                    AddPushpins(0, Places);
                    break;
            }
        }

        #endregion // Places_CollectionChanged()

        #region AddPushpins()

        private void AddPushpins(int startingIndex, System.Collections.IEnumerable places)
        {
            if (places != null)
            {
                // Items that are not IPlace are skipped without using up an index; e.g. starting
                // at 2, three places go to indexes 2, 3 and 4.
                foreach (IPlace place in places.OfType<IPlace>())
                {
                    AddPushpin(startingIndex++, place);
                }
            }
        }

        #endregion // AddPushpins()

        #region AddPushpin()

        /// <summary>
        /// Creates the rectangle, positions it if the map is in flat mode, inserts it and
        /// subscribes to the place; with no Map or another mode it stays at (0,0) with the default
        /// logical point.
        /// </summary>
        private void AddPushpin(int insertionIndex, IPlace place)
        {
            Size pushpinSize = PushpinSize;
            Point pushpinOrigin = PushpinOrigin;
            bool isDisabled = place.IsDisabled;

            TranslateTransform transform = new TranslateTransform();

            Rectangle pushpinElement = new Rectangle
            {
                DataContext = place,
                Width = pushpinSize.Width,
                Height = pushpinSize.Height,
                RenderTransform = transform,
                Fill = isDisabled ? DisabledPushpinFill : EnabledPushpinFill,
                Stroke = null
            };

            if (Map != null)
            {
                FlatMapMode mapMode = Map.Mode as FlatMapMode;
                if (mapMode != null)
                {
                    // LocationToLogicalPoint takes a sequence, so a one-element array is passed
                    // and its single result is taken.
                    Point logicalPoint = mapMode.LocationToLogicalPoint(new GeoCoordinate[] { place.Location }).First();
                    Point viewportPoint = mapMode.LogicalPointToViewportPoint(logicalPoint);

                    SetLogicalPoint(pushpinElement, logicalPoint);
                    // E.g. viewport point (200,150) with origin (10,30) gives a transform of
                    // (190,120).
                    transform.X = viewportPoint.X - pushpinOrigin.X;
                    transform.Y = viewportPoint.Y - pushpinOrigin.Y;
                }
            }

            pushpinElement.MouseLeftButtonDown += Pushpin_MouseLeftButtonDown;

            // E.g. index 7 with 5 pushpins becomes 5, keeping the rectangle before the popup; -1
            // becomes 0.
            insertionIndex = Math.Max(0, Math.Min(insertionIndex, PushpinCount));
            Children.Insert(insertionIndex, pushpinElement);
            PushpinCount += 1;

            // Lets a Location change move just this pushpin; RemovePushpin and ClearPushpins
            // unsubscribe it.
            INotifyPropertyChanged notifyPropertyChanged = place as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                notifyPropertyChanged.PropertyChanged += Place_PropertyChanged;
            }
        }

        private void Place_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names, IsDisabled included, do not alter an existing pushpin.
            if (e.PropertyName == "Location")
            {
                UpdatePushpinLocation(sender as IPlace);
            }
        }

        #endregion AddPushpin()

        #region RemovePushpins()

        private void RemovePushpins(System.Collections.IEnumerable places)
        {
            if (places != null)
            {
                foreach (IPlace place in places.OfType<IPlace>())
                {
                    RemovePushpin(place);
                }
            }
        }

        #endregion // RemovePushpins()

        #region RemovePushpin()

        /// <summary>
        /// Removes the first child whose DataContext is this place by reference, closing the popup
        /// first if it belongs to that pushpin, and keeps PushpinCount in step.
        /// </summary>
        private void RemovePushpin(IPlace place)
        {
            FrameworkElement element = Children.OfType<FrameworkElement>().FirstOrDefault(pushpin => pushpin.DataContext == place);
            if (element != null)
            {
                INotifyPropertyChanged notifyPropertyChanged = element.DataContext as INotifyPropertyChanged;
                if (notifyPropertyChanged != null)
                {
                    notifyPropertyChanged.PropertyChanged -= Place_PropertyChanged;
                }

                if (_pushpinDetails != null && _pushpinDetails.Pushpin == element)
                {
                    HidePushpinDetails();
                }

                element.MouseLeftButtonDown -= Pushpin_MouseLeftButtonDown;
                Children.Remove(element);
                PushpinCount -= 1;
            }
        }

        #endregion // RemovePushpin()

        #region ClearPushpins()

        private void ClearPushpins()
        {
            // Unhooks handlers from every FrameworkElement child before they are dropped.
            foreach (FrameworkElement element in Children.OfType<FrameworkElement>())
            {
                INotifyPropertyChanged notifyPropertyChanged = element.DataContext as INotifyPropertyChanged;
                if (notifyPropertyChanged != null)
                {
                    notifyPropertyChanged.PropertyChanged -= Place_PropertyChanged;
                }

                element.MouseLeftButtonDown -= Pushpin_MouseLeftButtonDown;
            }

            // The popup goes with Children, so its reference is also cleared below.
            Children.Clear();

            PushpinCount = 0;

            _pushpinDetails = null;
        }

        #endregion // ClearPushpins()

        #region UpdatePushpinLocations()

        /// <summary>
        /// Uses the cached logical points, so no geographic projection runs per frame; children
        /// without a TranslateTransform are skipped.
        /// </summary>
        private void UpdatePushpinLocations()
        {
            if (Map != null)
            {
                FlatMapMode mapMode = Map.Mode as FlatMapMode;
                if (mapMode != null)
                {
                    foreach (FrameworkElement pushpinElement in Children.OfType<FrameworkElement>())
                    {
                        TranslateTransform transform = pushpinElement.RenderTransform as TranslateTransform;
                        if (transform != null)
                        {
                            Point logicalPoint = GetLogicalPoint(pushpinElement);
                            Point viewportPoint = mapMode.LogicalPointToViewportPoint(logicalPoint);

                            transform.X = viewportPoint.X - PushpinOrigin.X;
                            transform.Y = viewportPoint.Y - PushpinOrigin.Y;
                        }
                    }
                }
            }
        }

        #endregion // UpdatePushpinLocations()

        #region UpdatePushpinLocation()

        /// <summary>
        /// Recomputes the logical point from the place's new Location and moves only its pushpin;
        /// does nothing if there is no pushpin or the map is not in flat mode.
        /// </summary>
        private void UpdatePushpinLocation(IPlace place)
        {
            if (place != null)
            {
                FrameworkElement pushpinElement = Children.OfType<FrameworkElement>().FirstOrDefault(element => element.DataContext == place);
                if ((pushpinElement != null) && (Map != null))
                {
                    FlatMapMode mapMode = Map.Mode as FlatMapMode;
                    if (mapMode != null)
                    {
                        TranslateTransform transform = pushpinElement.RenderTransform as TranslateTransform;
                        if (transform != null)
                        {
                            Point logicalPoint = mapMode.LocationToLogicalPoint(new GeoCoordinate[] { place.Location }).First();
                            Point viewportPoint = mapMode.LogicalPointToViewportPoint(logicalPoint);

                            SetLogicalPoint(pushpinElement, logicalPoint);
                            transform.X = viewportPoint.X - PushpinOrigin.X;
                            transform.Y = viewportPoint.Y - PushpinOrigin.Y;
                        }
                    }
                }
            }
        }

        #endregion // UpdatePushpinLocation()

        #region Pushpin_MouseLeftButtonDown()

        /// <summary>
        /// Raises a PushpinClick event when a pushpin is clicked.
        /// </summary>
        private void Pushpin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Copied to a local before the null check and the call.
            EventHandler<PushpinEventArgs> handler = PushpinClick;
            if (handler != null)
            {
                FrameworkElement element = (FrameworkElement)sender;
                handler(this, new PushpinEventArgs(element.DataContext as IPlace));
            }

            // Marks the routed event handled so ancestors such as the map don't act on the same
            // tap.
            e.Handled = true;
        }

        #endregion // Pushpin_MouseLeftButtonDown()

        #region PushpinDetails_Click()

        private void PushpinDetails_Click(object sender, EventArgs e)
        {
            EventHandler<PushpinEventArgs> handler = PushpinDetailsClick;
            if (handler != null)
            {
                // The sender is the popup.
                FrameworkElement element = (FrameworkElement)sender;
                handler(this, new PushpinEventArgs(element.DataContext as IPlace));
            }
        }

        #endregion

        #endregion // Methods
    }
}
