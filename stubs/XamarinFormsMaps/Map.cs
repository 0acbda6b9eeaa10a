// Stand-in for Xamarin.Forms.Maps (not served here): the map view keeps its pins and region
// without drawing tiles; the geocoder answers from Geocoder.KnownAddresses, read from the data file
// geocoder-addresses.json beside the program (address -> [latitude, longitude]).
namespace Xamarin.Forms.Maps
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public struct Position
    {
        /// <summary>
        /// Both values are kept as given, where Xamarin.Forms.Maps clamps latitude into -90..90.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        /// <summary>The user taps the pin's marker.</summary>
        public void SendMarkerClick()
        {
            MarkerClicked?.Invoke(this, new PinClickedEventArgs());
        }
    }

    public class Map : View
    {
        public MapType MapType { get; set; }

        public bool IsShowingUser { get; set; }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region last moved to, null before the first MoveToRegion.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }

    public class Geocoder
    {
        /// <summary>Address → positions the geocoder knows.</summary>
        public static IDictionary<string, IEnumerable<Position>> KnownAddresses { get; set; } = Read(Path.Combine(AppContext.BaseDirectory, "geocoder-addresses.json"));

        /// <summary>
        /// Answers only from KnownAddresses, not from the platform's geocoding service: an unknown
        /// or null address, or a null table, gives an empty list.
        /// </summary>
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            var known = KnownAddresses;
            IEnumerable<Position> positions = Enumerable.Empty<Position>();
            if (address != null && known != null && known.TryGetValue(address, out var found) && found != null)
            {
                positions = found.ToList();
            }

            return Task.FromResult(positions);
        }

        private static IDictionary<string, IEnumerable<Position>> Read(string file)
        {
            var addresses = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, double[]>>(File.ReadAllText(file)) : new Dictionary<string, double[]>();
            return addresses.ToDictionary(a => a.Key, a => (IEnumerable<Position>)new[] { new Position(a.Value[0], a.Value[1]) });
        }
    }
}
