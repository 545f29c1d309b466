/*
 * Shows a map page that, on its first appearance, places two fixed pins and a pin at the device's
 * current position, then centres the view on that position. The current position comes from a
 * high-accuracy geolocation request. If that request fails or returns null, the coordinates of the
 * first fixed pin are used instead.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace Lorveza.Com.THS.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        private bool arePinsAdded;

        public MapPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The pins are added on the first appearance only, so they are not repeated.
            if (arePinsAdded)
                return;
            // The flag is set before the await. If the page appears again while the location
            // lookup is still running, that second call returns early instead of adding the pins a
            // second time.
            arePinsAdded = true;
            await AddMapPins();
        }

        private async Task AddMapPins()
        {
            // ADD PINS
            Pin finfinnee = new Pin
            {
                Label = "Finfinnee",
                Type = PinType.SavedPin,
                Position = new Position(8.5368, 39.2487)
            };
            Pin mojo = new Pin { Label = "Mojo", Type = PinType.Generic, Position = new Position(8.5871, 39.1246) };
            // This is awaited before any pin is added, so all three pins are added together, after
            // the lookup or its fallback finishes.
            Position currentPosition = await GetCurrentLocation();
            Pin currentpin = new Pin {Label="current", Type=PinType.Generic, Position=currentPosition };

            MyMap.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async (sender) =>
                {
                }),
                NumberOfTapsRequired = 2
            });

            MyMap.Pins.Add(finfinnee);
            MyMap.Pins.Add(mojo);
            MyMap.Pins.Add(currentpin);
            // This gives a 5 km radius around the current position. With the fallback position,
            // the view centres on the first fixed pin.
            MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(currentPosition, Distance.FromKilometers(5)));
            double dist1 = Location.CalculateDistance(8.5368,39.2487,new Location(8.9829, 38.7596), DistanceUnits.Kilometers);
        }

        private void MyMap_MapClicked(object sender, MapClickedEventArgs e)
        {
            Position po = e.Position;
        }

        private async Task<Position> GetCurrentLocation()
        {
            var location = new Location();
            // Any exception from the location request is swallowed, so control falls through to
            // the fallback position below.
            try
            {
                GeolocationRequest gl = new GeolocationRequest(GeolocationAccuracy.High);
                location = await Geolocation.GetLocationAsync(gl);

                if (location != null)
                {
                    return new Position(location.Latitude, location.Longitude);
                }
            }
            catch (Exception)
            {
            }
            // This is reached on a null location or on an exception. The coordinates equal the
            // first fixed pin's position.
            return new Position(8.5368, 39.2487);
        }
    }
}
