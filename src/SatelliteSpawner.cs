using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Parses a three-line TLE file and places one sphere per satellite at a Keplerian position
/// computed once at start.
/// </summary>
public class SatelliteSpawner : MonoBehaviour
{
    public GameObject spherePrefab;
    public string tleFilePath;
    public float scaleFactor = 1000f;

    void Start()
    {
        // Read all lines from the file
        string[] lines = System.IO.File.ReadAllLines(tleFilePath);

        // Parse the lines for the TLE data
        for (int i = 0; i + 2 < lines.Length; i += 3)
        {
            // Check that the lines of this group contain enough characters
            if (lines[i].Length < 1 || lines[i+1].Length < 69 || lines[i + 2].Length < 69)
            {
                Debug.LogError("Invalid TLE format: line " + (i + 1) + " or " + (i + 2) + " or " + (i + 3) + " does not contain enough characters");
                continue;
            }

            // Check that the first character of lines 1 and 2 is a digit
            if (lines[i + 1].Substring(0, 1) != "1" || lines[i + 2].Substring(0, 1) != "2")
            {
                Debug.LogError("Invalid TLE format: first character of lines 1 and/or 2 in group " + (i / 3 + 1) + " is invalid");
                continue;
            }
            
            // Extract the TLE data from the lines
            string name = lines[i].Trim(); // trim newline character
            // Fields are read by fixed column, with the TLE's '.' decimals whatever the machine's culture.
            double inclination = double.Parse(lines[i + 2].Substring(8, 8), CultureInfo.InvariantCulture);
            double raan = double.Parse(lines[i + 2].Substring(17, 8), CultureInfo.InvariantCulture);
            // TLE stores eccentricity with an implied leading decimal point, so digits "0006703"
            // become 0.0006703.
            double eccentricity = double.Parse("0." + lines[i + 2].Substring(26, 7), CultureInfo.InvariantCulture); // add leading "0." to the eccentricity string
            double argOfPerigee = double.Parse(lines[i + 2].Substring(34, 8), CultureInfo.InvariantCulture);
            double meanAnomaly = double.Parse(lines[i + 2].Substring(43, 8), CultureInfo.InvariantCulture);
            double meanMotion = double.Parse(lines[i + 2].Substring(52, 11), CultureInfo.InvariantCulture);

            Debug.Log("Parsed TLE data for satellite " + name + ": inclination=" + inclination + ", raan=" + raan + ", eccentricity=" + eccentricity + ", argOfPerigee=" + argOfPerigee + ", meanAnomaly=" + meanAnomaly + ", meanMotion=" + meanMotion);

            // Create a sphere prefab to represent the satellite
            GameObject satellite = Instantiate(spherePrefab);

            // Set the position of the satellite based on its TLE data
            satellite.transform.position = CalculateSatellitePosition(inclination, raan, eccentricity, argOfPerigee, meanAnomaly, meanMotion);

            // Set the name of the game object
            satellite.name = name;
        }
    }

    // calculate the position of a satellite based on its TLE data
    Vector3 CalculateSatellitePosition(double inclination, double raan, double eccentricity, double argOfPerigee, double meanAnomaly, double meanMotion)
    {
        // convert TLE data to Earth-centered coordinates
        double earthRadius = 6378.137; // radius of Earth in kilometers
        double earthMu = 398600.4418; // gravitational constant of Earth in kilometers cubed per second squared

        // calculate mean motion in radians per second
        double meanMotionRad = meanMotion * 2 * Math.PI / (24 * 60 * 60);

        // calculate semi-major axis in kilometers
        double semiMajorAxis = Math.Pow(earthMu / Math.Pow(meanMotionRad, 2), 1.0 / 3.0);

        // calculate orbital period in seconds
        double orbitalPeriod = 2 * Math.PI * Math.Sqrt(Math.Pow(semiMajorAxis, 3) / earthMu);

        // calculate the mean anomaly at the current time
        double timeInOrbit = (Time.time - (int)Time.time) * orbitalPeriod; // time elapsed in the current orbit
        double currentMeanAnomaly = meanAnomaly * Math.PI / 180 + meanMotionRad * timeInOrbit;

        // adjust mean anomaly to be in the range 0 to 2*pi
        currentMeanAnomaly %= (2 * Math.PI);

        // iteratively calculate eccentric anomaly
        double eccentricAnomaly = currentMeanAnomaly;
        double tolerance = 0.00000001;
        double diff = 1;
        // Fixed-point iteration of Kepler's equation; it converges for eccentricity below 1.
        while (diff > tolerance)
        {
            double newEccentricAnomaly = currentMeanAnomaly + eccentricity * Math.Sin(eccentricAnomaly);
            diff = Math.Abs(newEccentricAnomaly - eccentricAnomaly);
            eccentricAnomaly = newEccentricAnomaly;
        }

        // calculate true anomaly
        double trueAnomaly = 2 * Math.Atan(Math.Sqrt((1 + eccentricity) / (1 - eccentricity)) * Math.Tan(eccentricAnomaly / 2));

        // adjust true anomaly to be in the range 0 to 2*pi
        trueAnomaly %= (2 * Math.PI);
        // in degrees, as the argument of perigee it is added to
        trueAnomaly *= 180 / Math.PI;

        // calculate position vector in orbital plane
        double rOrbit = semiMajorAxis * (1 - eccentricity * Math.Cos(eccentricAnomaly));

        // transform position vector to Earth-centered coordinates
        double xEci = rOrbit * (Math.Cos(raan * Math.PI / 180) * Math.Cos((argOfPerigee + trueAnomaly) * Math.PI / 180)
            - Math.Sin(raan * Math.PI / 180) * Math.Sin((argOfPerigee + trueAnomaly) * Math.PI / 180) * Math.Cos(inclination * Math.PI / 180));
        double yEci = rOrbit * (Math.Sin(raan * Math.PI / 180) * Math.Cos((argOfPerigee + trueAnomaly) * Math.PI / 180)
            + Math.Cos(raan * Math.PI / 180) * Math.Sin((argOfPerigee + trueAnomaly) * Math.PI / 180) * Math.Cos(inclination * Math.PI / 180));
        double zEci = rOrbit * Math.Sin((argOfPerigee + trueAnomaly) * Math.PI / 180) * Math.Sin(inclination * Math.PI / 180);

        // scale the Earth-centered coordinates to match the scaled Earth size
        double xScaled = xEci / earthRadius * scaleFactor;
        double yScaled = yEci / earthRadius * scaleFactor;
        double zScaled = zEci / earthRadius * scaleFactor;

        // return scaled Earth-centered coordinates as a Vector3
        return new Vector3((float)yScaled, (float)zScaled, (float)xScaled);
    }
}
