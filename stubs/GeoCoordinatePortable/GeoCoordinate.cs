// Stand-in for the GeoCoordinatePortable library, which no package registry serves: a latitude and
// longitude point with a great-circle (haversine) distance in metres. Written from this
// repository's callers.

namespace GeoCoordinatePortable;

/// <summary>A point on the Earth's surface given in decimal degrees.</summary>
public class GeoCoordinate
{
    // Mean Earth radius in metres (IUGG value), used for the spherical distance.
    private const double EarthRadiusMetres = 6371008.8;

    private readonly double latitude;
    private readonly double longitude;

    /// <param name="latitude">Degrees north, from -90 to 90.</param>
    /// <param name="longitude">Degrees east, from -180 to 180.</param>
    /// <exception cref="ArgumentOutOfRangeException">A value is outside its range or is NaN.</exception>
    public GeoCoordinate(double latitude, double longitude)
    {
        if (double.IsNaN(latitude) || latitude < -90 || latitude > 90)
        {
            throw new ArgumentOutOfRangeException(nameof(latitude), latitude, "Latitude must be between -90 and 90 degrees.");
        }

        if (double.IsNaN(longitude) || longitude < -180 || longitude > 180)
        {
            throw new ArgumentOutOfRangeException(nameof(longitude), longitude, "Longitude must be between -180 and 180 degrees.");
        }

        this.latitude = latitude;
        this.longitude = longitude;
    }

    /// <summary>Great-circle distance to <paramref name="other"/> in metres, on a spherical Earth.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="other"/> is null.</exception>
    public double GetDistanceTo(GeoCoordinate other)
    {
        ArgumentNullException.ThrowIfNull(other);

        double lat1 = DegreesToRadians(latitude);
        double lat2 = DegreesToRadians(other.latitude);
        double deltaLat = lat2 - lat1;
        double deltaLon = DegreesToRadians(other.longitude - longitude);

        double sinHalfLat = Math.Sin(deltaLat / 2);
        double sinHalfLon = Math.Sin(deltaLon / 2);
        double h = sinHalfLat * sinHalfLat + Math.Cos(lat1) * Math.Cos(lat2) * sinHalfLon * sinHalfLon;

        // Rounding can push h a hair above 1 for antipodal points; clamp before the square root.
        h = Math.Min(1.0, h);
        return 2 * EarthRadiusMetres * Math.Asin(Math.Sqrt(h));
    }

    private static double DegreesToRadians(double degrees) => degrees * Math.PI / 180.0;
}
