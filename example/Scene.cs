// The host's part of the engine: the scene built in code, as the editor would load it (no scene files; blank
// placeholders stand for the art), each script handed its references, and the frames run.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using One_Sgp4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every object and reference that the scripts expect in the scene, and steps the frames.
/// </summary>
public class Scene
{
    public readonly SatelliteManager manager;
    /// <summary>
    /// These are the three Text children of the manager's canvas, in order 0 to 2.
    /// </summary>
    public readonly Text[] texts = new Text[3];
    public readonly GameObject board, wand, marker, player;
    /// <summary>
    /// The Rotator is no GameObject, so Host.Reset in the constructor leaves it alone.
    /// </summary>
    public readonly Rotator rotator = new Rotator();
    public readonly ISSPosition iss;
    public readonly SatelliteSpawner spawner;
    public readonly DipoleAntenna antenna;
    public readonly LerpPosition lerp;

    /// <summary>The data folder: TLE/ for the tracker and the spawner.</summary>
    public static string DataFolder()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        // This walks up from the program's folder until one holds data/TLE. With no such folder,
        // Parent becomes null and the next lookup throws.
        while (!Directory.Exists(Path.Combine(folder.FullName, "data", "TLE")))
        {
            folder = folder.Parent;
        }
        return Path.Combine(folder.FullName, "data");
    }

    /// <summary>Builds the scene; the Logger writes under logFolder.</summary>
    public Scene(string logFolder)
    {
        // Host.Reset clears every earlier object and sets Time.time to zero, so the scene starts
        // empty.
        Host.Reset();
        string data = DataFolder(), amateur = Path.Combine(data, "TLE", "amateur.txt");
        Application.persistentDataPath = data;
        Application.dataPath = logFolder;

        // A prefab root is never active in the hierarchy, so its scripts don't run and Find skips
        // it; only clones made by Instantiate take part.
        GameObject earthPrefab = Prefab("Earth");
        // Atmosphere takes child 0 of every Earth clone, which is why Satellite(i) reads child i +
        // 1.
        Child(earthPrefab, "Atmosphere");
        GameObject satellitePrefab = Prefab("Satellite");
        satellitePrefab.transform.localScale = Vector3.one * 0.03f;
        satellitePrefab.AddComponent<MeshRenderer>();
        satellitePrefab.AddComponent<SphereCollider>();
        Child(satellitePrefab, "Spot Light").SetActive(false);
        Canvas label = Child(satellitePrefab, "Label").AddComponent<Canvas>();
        Child(label.gameObject, "Label Text").AddComponent<Text>();
        // These fields point inside the prefab; Clone repoints them at each copy's own Label.
        satellitePrefab.AddComponent<CanvasInstantiator>().canvas = label;
        HitSoundAndDisabe hit = satellitePrefab.AddComponent<HitSoundAndDisabe>();
        hit.canvas = label;
        hit.SatToWand = Prefab("SatToWand");
        hit.SatToWand.AddComponent<MoveToWand>().hitSound = new AudioClip { name = "hit sound" };
        hit.SatToWand.AddComponent<AudioSource>();

        wand = new GameObject("Player1Wand");
        wand.transform.position = new Vector3(1, 1.5f, -2);
        wand.AddComponent<LineRenderer>();
        marker = new GameObject("Pointer") { tag = "ExternalRaycast" };
        marker.AddComponent<Collider>();
        wand.AddComponent<RaycastMove>().objectToMove = marker;
        // SetParent keeps world position, so the tip sits at the wand's origin.
        player = Child(wand, "Wand Tip");
        player.tag = "Player";
        player.AddComponent<Collider>();

        board = new GameObject("Board");
        BoardLook look = board.AddComponent<BoardLook>();
        // A private [SerializeField], set as the editor's inspector would.
        typeof(BoardLook).GetField("lookTarget", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(look, wand.transform);

        GameObject managerObject = new GameObject("Satellite Manager");
        managerObject.AddComponent<Logger>();
        manager = managerObject.AddComponent<SatelliteManager>();
        manager.earthPrefab = earthPrefab;
        manager.satellitePrefab = satellitePrefab;
        manager.boardOrgin = board;
        manager.satsCanvas = new GameObject("Sats Canvas").AddComponent<Canvas>();
        for (int i = 0; i < 3; i++)
        {
            texts[i] = Child(manager.satsCanvas.gameObject, "Text " + i).AddComponent<Text>();
        }
        manager.clickAudio = new GameObject("Click Audio").AddComponent<AudioSource>();

        RotatorController rotatorController = new GameObject("Rotator Controller").AddComponent<RotatorController>();
        // The serial port is the pseudo-terminal that the Rotator reads.
        rotatorController.portName = rotator.DevicePath;
        rotatorController.satelliteManager = manager;

        iss = new GameObject("ISS Position").AddComponent<ISSPosition>();
        // First throws if no record in the file is named "ISS (ZARYA)".
        iss.SatTLE = ParserTLE.ParseFile(amateur, null).First(t => t.getName() == "ISS (ZARYA)");
        iss.antiochCA = new Coordinate(38.0049, -121.8058, 0);

        spawner = new GameObject("Satellite Spawner").AddComponent<SatelliteSpawner>();
        spawner.tleFilePath = amateur;
        spawner.spherePrefab = Prefab("Sphere");

        GameObject antennaObject = new GameObject("Dipole Antenna");
        antennaObject.AddComponent<MeshFilter>();
        antennaObject.AddComponent<MeshRenderer>();
        antenna = antennaObject.AddComponent<DipoleAntenna>();

        lerp = new GameObject("Lerp").AddComponent<LerpPosition>();
        lerp.targetPosition = new Vector3(0, 2, 0);
    }

    static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    public GameObject Earth => GameObject.Find("Earth(Clone)");

    /// <summary>The tracker's satellite i: child i + 1 of the Earth.</summary>
    public GameObject Satellite(int index) => Earth.transform.GetChild(index + 1).gameObject;

    /// <summary>The spawner's spheres: objects at the root named after a satellite of its file.</summary>
    public GameObject[] Spheres()
    {
        // Every third line, starting at 0, is a record's name line in the three-line TLE format.
        string[] names = File.ReadAllLines(spawner.tleFilePath).Where((line, i) => i % 3 == 0).Select(line => line.Trim()).ToArray();
        // Objects that have a parent are left out, and Host.Objects drops inactive ones.
        return Host.Objects.Where(o => o.transform.parent == null && names.Contains(o.name)).ToArray();
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Host.Frame();
        }
    }

    /// <summary>The user points the wand at a spot.</summary>
    public void Aim(Vector3 spot) => wand.transform.rotation = Quaternion.LookRotation(spot - wand.transform.position);
}
