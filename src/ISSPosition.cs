/*
 * Every frame propagates SatTLE to the current UTC time with WGS-72 constants and converts it to
 * spherical coordinates seen from antiochCA. Azimuth (y) and elevation (z) are logged when
 * elevation reaches minElevation.
 */
using UnityEngine;
using One_Sgp4;

public class ISSPosition : MonoBehaviour
{
    public Tle SatTLE;
    public Coordinate antiochCA;
    public double minElevation;

    void Update()
    {
        EpochTime now = new EpochTime(System.DateTime.UtcNow);
        Sgp4Data issPos = SatFunctions.getSatPositionAtTime(SatTLE, now, Sgp4.wgsConstant.WGS_72);
        Point3d llaSphe = SatFunctions.calcSphericalCoordinate(antiochCA, now, issPos);
        double Azimuth = llaSphe.y;
        double Elevation = llaSphe.z;
        if(Elevation >= minElevation)
        {
            Debug.Log("ISS Azimuth: " + Azimuth + " Elevation: " + Elevation);
        }
    }
}
