// Stand-in for the Xamarin.Forms.Maps renderer package, which is not served here: only the members this app calls, no native map.
namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan();
    }
}
