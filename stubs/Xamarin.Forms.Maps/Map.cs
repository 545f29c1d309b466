// Stand-in for the Xamarin.Forms.Maps renderer package, which is not served here: only the members this app calls, no native map.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), default(bool));

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        /// <summary>
        /// Does nothing here, where Xamarin.Forms.Maps moves the visible map to the given span.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
        }

        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }
    }
}
