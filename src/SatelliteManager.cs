/*
 * Loads satellite TLE records and spawns up to 30 markers per frame as children of a scaled Earth.
 * A per-frame coroutine propagates every record with SGP4 to UTC plus timeMult minutes and moves
 * the matching marker. Wand buttons load a second file in five interleaved passes, speed up or
 * reset the clock, and step the selected index. The selected marker gets a light, becomes
 * BoardLook's follow target and has its azimuth and elevation computed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using One_Sgp4;
using TiltFive;
using UnityEngine;
using UnityEngine.UI;
using static TiltFive.Input;

public class SatelliteManager : MonoBehaviour
{
    public GameObject satellitePrefab;
    public GameObject earthPrefab;
    public Vector3 earthOffset;
    /// <summary>
    /// Multiplied by earthRadius 6371 this gives about 1.0, so the Earth is drawn near unit scale
    /// and propagated positions use the same factor.
    /// </summary>
    private const float scaleFactor = 0.00015696124f;
    private GameObject earth;
    /// <summary>
    /// Markers are keyed by tleList index. Entries not yet spawned have no key, so their positions
    /// are computed but not applied.
    /// </summary>
    private Dictionary<int, GameObject> satellites = new Dictionary<int, GameObject>();
    public List<Tle> tleList = new List<Tle>();
    private List<Sgp4> sgp4PropagatorList = new List<Sgp4>();
    private const float earthRadius = 6371f;
    /// <summary>
    /// TLEcounter is the next tleList index to spawn. TLECounterOffset counts T5 presses and gives
    /// each active-file pass its start index, from 0 to 4.
    /// </summary>
    private int TLEcounter, TLECounterOffset;
    private bool loadOnce = true;
    public int maxSatelliteUpdatesPerFrame = 400;
    public int totalLoadedSatellites;

    /// <summary>
    /// fastTimeConst is added to the minute offset timeMult every frame, so 0.1 at 60 fps advances
    /// 6 simulated minutes per real second.
    /// </summary>
    public float timeMult;
    public float fastTimeConst;
    public GameObject boardOrgin;
    private BoardLook boardLook;
    private int satelliteIndex;
    private string satelliteName1 = " ";
    private string satelliteName2 = " ";
    private string satelliteName3 = " ";
    public Canvas satsCanvas;
    private Coordinate observer = new Coordinate(38.0049, -121.8058, 000);
    public AudioSource clickAudio;
    public double minElevation;
    public double Azimuth;
    public double Elevation;
    string fileName = "";
    private string filePath;

    private Logger logger;
    void Start()
    {
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 0;
        logger = GetComponent<Logger>();
        // Without a Logger, nothing below runs and the position coroutine never starts.
        if (logger == null)
        {
            Debug.LogError("Logger component not found");
            return;
        }
        logger.Log("SampleUsage script started");
        boardLook = boardOrgin.GetComponent<BoardLook>();
        earth = Instantiate(earthPrefab, Vector3.zero, Quaternion.identity);
        // Scale the Earth object
        earth.transform.localScale = Vector3.one * scaleFactor * earthRadius;
        earth.transform.position = Vector3.one;
        // Path to the folder containing the TLE data text file
        filePath = Application.persistentDataPath + "/TLE/amateur.txt";
        fileName = "amateur";
        // Populate the TLE list from the data file
        PopulateTLEList();
        
        // Activate the Canvas
        satsCanvas.gameObject.SetActive(true);
        StartCoroutine(UpdateSatellitePositions());
    }

    void PopulateTLEList()
    {
        // Check if the file exists
        if (File.Exists(filePath))
        {
            // Read the TLE data from the file
            tleList = ParserTLE.ParseFile(filePath, null);
        }
        else
        {
            // A missing file leaves tleList unchanged, so spawning and propagation keep using the
            // records already there.
            Debug.LogError("TLE data file not found: " + filePath);
        }
    }

    void InstantiateSats()
    {
        // Instantiate satellite prefabs and set initial positions
        Tle tle = tleList[TLEcounter];
        // Kept under its tleList index, as the active passes spawn out of list order.
        GameObject satellite = Instantiate(satellitePrefab, Vector3.zero, Quaternion.identity);
        // Parenting makes the position a local offset from the Earth's centre, scaled and moved
        // with it.
        satellite.transform.SetParent(earth.transform);
        satellite.name = tle.getName();
        satellites[TLEcounter] = satellite;
        // Amateur entries are spawned one by one; other files take every fifth entry, so a pass at
        // offset 2 spawns 2, 7, 12 and so on.
        if(fileName.Equals("amateur"))
        {
            TLEcounter += 1;
        }
        else
        {
            TLEcounter += 5;
        }
    }
    
    void Update()
    {
        // 300 amateur records take 10 frames to spawn.
        for (int i = 0; i < 30; i++)
        {
            if (TLEcounter < tleList.Count)
            {
                InstantiateSats();
                totalLoadedSatellites++;

            }
        }
        // T5 starts the next active-file pass. Only the first press, at offset 0, destroys the
        // amateur markers and resets the count.
        TryGetButtonDown(WandButton.T5, out bool triggerBtnDown, 0, PlayerIndex.One);
        if (triggerBtnDown && loadOnce)
        {
            if(TLECounterOffset == 0)
            {
                totalLoadedSatellites = 0;
                fileName = "active";
                // The amateur satellites make way for the active ones.
                foreach (GameObject satellite in satellites.Values)
                {
                    Destroy(satellite);
                }
                satellites.Clear();
            }
            loadOnce = false;
            filePath = Application.persistentDataPath + "/TLE/active.txt";
            PopulateTLEList();
            // After the fifth press the offset is 5, so the check below no longer re-arms loadOnce
            // and further T5 presses do nothing.
            TLEcounter = TLECounterOffset;
            TLECounterOffset++;
        }

        TryGetButtonDown(WandButton.A, out bool aBtnDown, 0, PlayerIndex.One);
        TryGetButtonDown(WandButton.Y, out bool yBtnDown, 0, PlayerIndex.One);
        // A toggles the fast clock between off and 0.1 minutes per frame. Y snaps the offset back
        // to real time but leaves the fast clock running.
        if (aBtnDown)
        {
            if(fastTimeConst == 0)
            {
                fastTimeConst = 0.1f;
            }
            else
            {
                fastTimeConst = 0f;
            }
            clickAudio.Play();
        }
        if (yBtnDown)
        {
            timeMult = 0f;
            clickAudio.Play();
        }
       
        timeMult += fastTimeConst;
        // Change satelliteIndex
        TryGetButtonDown(WandButton.One, out bool oneBtnDown, 0, PlayerIndex.One);
        TryGetButtonDown(WandButton.Two, out bool twoBtnDown, 0, PlayerIndex.One);
        // The selection stays within 0 to Count-1, and the click plays only when the index
        // changes.
        if (oneBtnDown)
        {
            if(satelliteIndex > 0)
            {
                satelliteIndex--;
                clickAudio.Play();
            }
        }
        if (twoBtnDown)
        {
            if (satelliteIndex < tleList.Count - 1)
            {
                satelliteIndex++;
                clickAudio.Play();
            }
        }
        if(TLECounterOffset < 5)
        {
            loadOnce = true;
        }
    }
    /// <summary>
    /// Returns the entry's scene position at currentTime from the propagator cached at index i. The
    /// cached propagator is rebuilt with WGS-84 constants when it holds a different TLE, as after a
    /// file reload.
    /// </summary>
    Vector3 ComputeSatellitePosition(int i, Tle tle, EpochTime currentTime, Sgp4Data reusableData)
    {
        // Reuse or update the propagator for this satellite
        Sgp4 propagator;
        if (i < sgp4PropagatorList.Count)
        {
            propagator = sgp4PropagatorList[i];
            if (propagator.TleData != tle)
            {
                propagator = new Sgp4(tle, Sgp4.wgsConstant.WGS_84);
                sgp4PropagatorList[i] = propagator;
            }
        }
        else
        {
            propagator = new Sgp4(tle, Sgp4.wgsConstant.WGS_84);
            sgp4PropagatorList.Add(propagator);
        }

        // Calculate the satellite's position at the current time using SGP4
        propagator.runSgp4Cal(currentTime, currentTime, 1.0 / 30, reusableData);

        // Update the satellite's position
        Sgp4Data data = propagator.getResults().FirstOrDefault();
        propagator.getResults().Clear();

        return new Vector3((float)data.getX(), (float)data.getY(), (float)data.getZ()) * scaleFactor;
    }

    /// <summary>
    /// Loops forever and yields once per frame, after the whole list has been propagated.
    /// </summary>
    IEnumerator UpdateSatellitePositions()
    {
        Sgp4Data reusableData = new Sgp4Data(-1);
        while (true)
        {
            // Update the time
            EpochTime currentTime = new EpochTime(System.DateTime.UtcNow.AddMinutes(timeMult));
            satelliteName1 = " ";
            satelliteName2 = " ";
            satelliteName3 = " ";
            // The countdown does not spread work across frames. Each time it reaches zero (every
            // 400 entries by default) the selected marker is recomputed and the clock is re-read,
            // so later entries use a fresher time.
            int updateCounter = maxSatelliteUpdatesPerFrame; // Counter to track satellite updates per frame
            for (int i = 0; i < tleList.Count; i++)
            {
                Tle tle = tleList[i];
                Vector3 position;

                try
                {
                    position = ComputeSatellitePosition(i, tle, currentTime, reusableData);
                }
                catch (System.ArgumentException)
                {
                    // Entries that throw ArgumentException are skipped, and because continue jumps
                    // past the countdown they do not count toward a batch.
                    continue;
                }

                // Find the satellite spawned for this entry, if any, and update its position
                if (satellites.TryGetValue(i, out GameObject satellite))
                {
                    if (satellite != null)
                    {
                        satellite.transform.localPosition = position;
                        // The neighbours on either side have their Spot Light turned off and fill
                        // the first and third name lines. Names are reset each pass, so a missing
                        // neighbour shows blank.
                        if(satelliteIndex-1 == i)
                        {
                            satellite.transform.Find("Spot Light").gameObject.SetActive(false);
                            satelliteName1 = satellite.name;
                        }
                        if (satelliteIndex == i)
                        {
                            boardLook.followTarget = satellite;
                            CalcAzEl(currentTime, tle);
                            satellite.transform.Find("Spot Light").gameObject.SetActive(true);
                            satelliteName2 = satellite.name;
                        }
                        if (satelliteIndex + 1 == i)
                        {
                            satellite.transform.Find("Spot Light").gameObject.SetActive(false);
                            satelliteName3 = satellite.name;
                        }
                    }
                }

                // After each batch of updates, refresh the selected satellite and the current time
                updateCounter--;
                if (updateCounter == 0)
                {
                    updateCounter = maxSatelliteUpdatesPerFrame;
                    //recompute a satellites position
                    if (satelliteIndex < tleList.Count && satellites.TryGetValue(satelliteIndex, out GameObject selected))
                    {
                        try
                        {
                            position = ComputeSatellitePosition(satelliteIndex, tleList[satelliteIndex], currentTime, reusableData);
                            selected.transform.localPosition = position;
                        }
                        catch (System.ArgumentException)
                        {
                        }
                    }
                    currentTime = new EpochTime(System.DateTime.UtcNow.AddMinutes(timeMult));
                }
            }


            // Get the text components from the game objects
            Text[] texts = satsCanvas.GetComponentsInChildren<Text>();

            // This relies on the canvas's Text children coming in order: names, then time, then
            // count.
            Text timeText = texts[1];
            Text namesText = texts[0];
            Text countText = texts[2];

            // Change the satellite name at index 1 and update the text UI labels
            namesText.text = satelliteName1 + "\n" + satelliteName2 + "\n" + satelliteName3 + "\n";
            timeText.text = "Time: " + currentTime;
            countText.text = "Showing: " + totalLoadedSatellites + "/" + tleList.Count + "\n" + fileName + " satellites";

            yield return null; // Update satellite positions once per frame
        }
    }

    /// <summary>
    /// Recomputes the satellite with WGS-72 constants and stores azimuth (y) and elevation (z) of
    /// the spherical result in the public fields that RotatorController reads. Values at or above
    /// minElevation are logged.
    /// </summary>
    void CalcAzEl(EpochTime now, Tle SatTLE)
    {
        Sgp4Data satellitePos = SatFunctions.getSatPositionAtTime(SatTLE, now, Sgp4.wgsConstant.WGS_72);
        Point3d llaSphe = SatFunctions.calcSphericalCoordinate(observer, now, satellitePos);
        Azimuth = llaSphe.y;
        Elevation = llaSphe.z;
        if (Elevation >= minElevation)
        {
            Debug.Log(SatTLE.getName() + " Azimuth: " + Azimuth + " Elevation: " + Elevation);
        }
    }
}
