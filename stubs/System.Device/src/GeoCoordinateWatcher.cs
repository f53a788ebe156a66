/*
 * Stand-in for System.Device.Location of the .NET Framework (System.Device.dll, which Mono lacks):
 * a location device whose position comes from a setting, the environment variable
 * GARMEVAN_GEOLOCATION = "latitude,longitude[,accuracy in metres]" (invariant culture).
 * Start reports Ready with that position, or NoData (position unknown) without the setting.
 */
using System.Globalization;

namespace System.Device.Location
{
    public enum GeoPositionStatus
    {
        Ready = 0,
        Initializing = 1,
        NoData = 2,
        Disabled = 3
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate()
        {
            Latitude = Longitude = HorizontalAccuracy = VerticalAccuracy = double.NaN;
        }

        /// <summary>
        /// In this stub the third argument sets HorizontalAccuracy and no range is checked, whereas
        /// System.Device's three-argument GeoCoordinate constructor takes altitude and throws
        /// ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside -180
        /// to 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude, double horizontalAccuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            HorizontalAccuracy = horizontalAccuracy;
            VerticalAccuracy = double.NaN;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double HorizontalAccuracy { get; private set; }
        public double VerticalAccuracy { get; private set; }
        public bool IsUnknown => double.IsNaN(Latitude) || double.IsNaN(Longitude);
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T position)
        {
            Timestamp = timestamp;
            Location = position;
        }

        public DateTimeOffset Timestamp { get; private set; }
        public T Location { get; private set; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);

        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.Disabled;

        public void Start(bool suppressPermissionPrompt)
        {
            var setting = Environment.GetEnvironmentVariable("GARMEVAN_GEOLOCATION");
            if (string.IsNullOrEmpty(setting))
            {
                Status = GeoPositionStatus.NoData;
            }
            else
            {
                var parts = setting.Split(',');
                double Part(int i) => i < parts.Length ? double.Parse(parts[i], CultureInfo.InvariantCulture) : double.NaN;
                Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, new GeoCoordinate(Part(0), Part(1), Part(2)));
                Status = GeoPositionStatus.Ready;
            }
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(Status));
        }

        public void Dispose()
        {
            Status = GeoPositionStatus.Disabled;
        }
    }
}
