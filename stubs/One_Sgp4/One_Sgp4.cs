// Stand-in for the One_Sgp4 orbit library, which no registry serves: a small replacement written from its callers.
// It moves a TLE's mean elements from the TLE's epoch by two-body Kepler motion (no SGP4 perturbations), and gives
// look angles from Greenwich mean sidereal time and the observer's place on the WGS-84 ellipsoid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace One_Sgp4
{
    public class Tle
    {
        readonly string name;
        internal readonly DateTime epoch;
        internal readonly double inclination, rightAscension, eccentricity, argumentOfPerigee, meanAnomaly, meanMotion;

        internal Tle(string name, string line1, string line2)
        {
            this.name = name.Trim();
            int year = int.Parse(line1.Substring(18, 2));
            epoch = new DateTime(year < 57 ? 2000 + year : 1900 + year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(Field(line1, 20, 12) - 1);
            inclination = Field(line2, 8, 8);
            rightAscension = Field(line2, 17, 8);
            eccentricity = Field("0." + line2.Substring(26, 7), 0, 9);
            argumentOfPerigee = Field(line2, 34, 8);
            meanAnomaly = Field(line2, 43, 8);
            meanMotion = Field(line2, 52, 11);
        }

        static double Field(string line, int start, int length) => double.Parse(line.Substring(start, length), CultureInfo.InvariantCulture);

        public string getName() => name;
    }

    public static class ParserTLE
    {
        /// <summary>Reads a file of three-line records: a name, line 1 and line 2.</summary>
        public static List<Tle> ParseFile(string path, string satelliteNumber)
        {
            string[] lines = File.ReadAllLines(path);
            var tles = new List<Tle>();
            for (int i = 0; i + 2 < lines.Length; i += 3)
            {
                tles.Add(new Tle(lines[i], lines[i + 1], lines[i + 2]));
            }
            return tles;
        }
    }

    public class EpochTime
    {
        internal readonly DateTime time;

        public EpochTime(DateTime time) => this.time = time;

        public override string ToString() => time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC";
    }

    /// <summary>A position in kilometres, Earth-centred inertial.</summary>
    public class Sgp4Data
    {
        internal double x, y, z;

        public Sgp4Data(int satelliteNumber) { }

        public double getX() => x;
        public double getY() => y;
        public double getZ() => z;
    }

    public class Sgp4
    {
        public enum wgsConstant { WGS_72, WGS_84 }

        public Tle TleData { get; }
        readonly double semiMajorAxis, meanMotion;
        readonly List<Sgp4Data> results = new List<Sgp4Data>();

        public Sgp4(Tle tle, wgsConstant wgs)
        {
            if (tle.eccentricity >= 1 || tle.meanMotion <= 0)
            {
                throw new ArgumentException("Elements of " + tle.getName() + " have no closed orbit");
            }
            TleData = tle;
            double mu = wgs == wgsConstant.WGS_72 ? 398600.8 : 398600.5; // km^3/s^2
            meanMotion = tle.meanMotion * 2 * Math.PI / 86400; // radians a second
            semiMajorAxis = Math.Pow(mu / (meanMotion * meanMotion), 1.0 / 3);
        }

        /// <summary>Adds one position a step from start to stop; reusableData, where given, is filled each step.</summary>
        public void runSgp4Cal(EpochTime start, EpochTime stop, double stepMinutes, Sgp4Data reusableData)
        {
            for (DateTime time = start.time; time <= stop.time; time = time.AddMinutes(stepMinutes))
            {
                results.Add(Position(time, reusableData ?? new Sgp4Data(0)));
            }
        }

        public List<Sgp4Data> getResults() => results;

        internal Sgp4Data Position(DateTime time, Sgp4Data data)
        {
            Tle tle = TleData;
            double e = tle.eccentricity;
            double meanAnomaly = (tle.meanAnomaly * SatFunctions.Deg + meanMotion * (time - tle.epoch).TotalSeconds) % (2 * Math.PI);
            double eccentricAnomaly = meanAnomaly;
            for (int i = 0; i < 20; i++)
            {
                eccentricAnomaly -= (eccentricAnomaly - e * Math.Sin(eccentricAnomaly) - meanAnomaly) / (1 - e * Math.Cos(eccentricAnomaly));
            }
            // In the orbit's plane, p toward perigee, q a quarter turn on; then turned by the argument of perigee,
            // the inclination and the right ascension of the ascending node.
            double p = semiMajorAxis * (Math.Cos(eccentricAnomaly) - e);
            double q = semiMajorAxis * Math.Sqrt(1 - e * e) * Math.Sin(eccentricAnomaly);
            double w = tle.argumentOfPerigee * SatFunctions.Deg, node = tle.rightAscension * SatFunctions.Deg, inclination = tle.inclination * SatFunctions.Deg;
            double alongNode = p * Math.Cos(w) - q * Math.Sin(w), acrossNode = p * Math.Sin(w) + q * Math.Cos(w);
            data.x = alongNode * Math.Cos(node) - acrossNode * Math.Cos(inclination) * Math.Sin(node);
            data.y = alongNode * Math.Sin(node) + acrossNode * Math.Cos(inclination) * Math.Cos(node);
            data.z = acrossNode * Math.Sin(inclination);
            return data;
        }
    }

    public class Coordinate
    {
        internal readonly double latitude, longitude, altitude;

        /// <summary>Degrees, and kilometres above the ellipsoid.</summary>
        public Coordinate(double latitude, double longitude, double altitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.altitude = altitude;
        }
    }

    public class Point3d
    {
        public double x, y, z;
    }

    public static class SatFunctions
    {
        internal const double Deg = Math.PI / 180;

        public static Sgp4Data getSatPositionAtTime(Tle tle, EpochTime time, Sgp4.wgsConstant wgs) => new Sgp4(tle, wgs).Position(time.time, new Sgp4Data(0));

        /// <summary>Range in km (x), azimuth (y) and elevation (z) in degrees of the position seen from the observer.</summary>
        public static Point3d calcSphericalCoordinate(Coordinate observer, EpochTime time, Sgp4Data data)
        {
            const double radius = 6378.137, flattening = 1 / 298.257223563, e2 = flattening * (2 - flattening);
            double latitude = observer.latitude * Deg;
            // The observer's meridian in the inertial frame: its longitude plus Greenwich mean sidereal time.
            double days = (time.time - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays;
            double meridian = (observer.longitude + 280.46061837 + 360.98564736629 * days) % 360 * Deg;
            double n = radius / Math.Sqrt(1 - e2 * Math.Sin(latitude) * Math.Sin(latitude));
            double rx = data.x - (n + observer.altitude) * Math.Cos(latitude) * Math.Cos(meridian);
            double ry = data.y - (n + observer.altitude) * Math.Cos(latitude) * Math.Sin(meridian);
            double rz = data.z - (n * (1 - e2) + observer.altitude) * Math.Sin(latitude);
            double east = -Math.Sin(meridian) * rx + Math.Cos(meridian) * ry;
            double north = -Math.Sin(latitude) * (Math.Cos(meridian) * rx + Math.Sin(meridian) * ry) + Math.Cos(latitude) * rz;
            double up = Math.Cos(latitude) * (Math.Cos(meridian) * rx + Math.Sin(meridian) * ry) + Math.Sin(latitude) * rz;
            double range = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            return new Point3d { x = range, y = (Math.Atan2(east, north) / Deg + 360) % 360, z = Math.Asin(up / range) / Deg };
        }
    }
}
