// Stand-in for the Xamarin.Forms.Maps renderer package, which is not served here: only the members this app calls, no native map.
using System;

namespace Xamarin.Forms.Maps
{
    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}
