// Stand-in for the Xamarin.Forms.Maps renderer package, which is not served here: only the members this app calls, no native map.
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }
}
