// One test a job, through the example's scene as the program joins the scripts, then the rules the jobs rest on.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using TiltFive;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Distances between a satellite and the Earth are divided by this and must then fall between
    /// 6700 and 6900.
    /// </summary>
    const float scale = 0.00015696124f;
    /// <summary>
    /// xUnit makes a new instance for each test, so every test builds a fresh scene over its own
    /// new temporary folder.
    /// </summary>
    readonly Scene scene = new Scene(Directory.CreateTempSubdirectory().FullName);

    // Every job runs as on a machine whose culture writes decimal commas.
    public JobTests() => CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("fr-FR");

    /// <summary>
    /// Swaps the console writer to capture what act prints, and the finally block restores it even
    /// when act throws, so later output still reaches the real console.
    /// </summary>
    static string Output(Action act)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            act();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    void Press(WandButton button)
    {
        // The scripts only see the press on a frame, so one frame runs straight after it.
        TiltFive.Input.Press(button);
        scene.Frames(1);
    }

    string[] ShownNames => scene.texts[0].text.Split('\n');
    /// <summary>
    /// Reads the 19 characters from index 6 of the second text as a UTC timestamp; a positive span
    /// means the shown clock runs ahead of the real one.
    /// </summary>
    TimeSpan ShownTimeAhead => DateTime.ParseExact(scene.texts[1].text.Substring(6, 19), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) - DateTime.UtcNow;
    bool LightOn(int index) => scene.Satellite(index).transform.Find("Spot Light").gameObject.activeSelf;

    [Fact]
    public void TrackerShowsTheAmateurSatellitesMovingOnTheScaledEarthWithTheirLookAngles()
    {
        // At -90 no satellite is below the limit, so the look angles are logged whatever the
        // elevation.
        scene.manager.minElevation = -90;
        string log = Output(() => scene.Frames(2));
        int count = scene.manager.tleList.Count;
        // The Earth holds one child for each satellite in the list plus one more.
        Assert.Equal(count + 1, scene.Earth.transform.childCount);
        Assert.Equal("ISS (ZARYA)", scene.Satellite(0).name);
        Assert.InRange(Vector3.Distance(scene.Satellite(0).transform.position, scene.Earth.transform.position) / scale, 6700, 6900);
        // Before the first entry stands a blank placeholder, and the final empty string comes from
        // the trailing line break.
        Assert.Equal(new[] { " ", "ISS (ZARYA)", scene.Satellite(1).name, "" }, ShownNames);
        Assert.InRange(ShownTimeAhead.TotalSeconds, -60, 1);
        Assert.Equal($"Showing: {count}/{count}\namateur satellites", scene.texts[2].text);
        Assert.Matches(@"ISS \(ZARYA\) Azimuth: \S+ Elevation: \S+", log);
        Assert.InRange(scene.manager.Azimuth, 0, 360);
        Assert.InRange(scene.manager.Elevation, -90, 90);

        Vector3 position = scene.Satellite(0).transform.position;
        double azimuth = scene.manager.Azimuth;
        // The real clock has to move before the next frame, or position and azimuth could come out
        // unchanged.
        Thread.Sleep(100);
        scene.Frames(1);
        Assert.NotEqual(position, scene.Satellite(0).transform.position);
        Assert.NotEqual(azimuth, scene.manager.Azimuth);
    }

    [Fact]
    public void TriggerLoadsAFifthOfTheActiveListAPressForFivePressesOnly()
    {
        scene.Frames(2);
        for (int press = 1; press <= 6; press++)
        {
            Press(WandButton.T5);
            scene.Frames(1);
            int active = scene.manager.tleList.Count;
            // This sums the ceiling of (active - offset) / 5 over the presses made so far, capped
            // at five; with 23 active the shares are 5, 5, 5, 4 and 4, which load all 23, so a
            // sixth press adds nothing.
            int loaded = Enumerable.Range(0, Math.Min(press, 5)).Sum(offset => (active - offset + 4) / 5);
            Assert.Equal($"Showing: {loaded}/{active}\nactive satellites", scene.texts[2].text);
            Assert.Equal(1 + loaded, scene.Earth.transform.childCount);
        }
        Press(WandButton.Two);
        Assert.Equal(scene.manager.tleList[1].getName(), ShownNames[1]);
        // Pressing Two moves the selection to the second entry, and the board follows that
        // satellite.
        Assert.Equal(scene.manager.tleList[1].getName(), scene.board.GetComponent<BoardLook>().followTarget.name);
    }

    [Fact]
    public void ATogglesFastTimeAndYReturnsTheClockToNow()
    {
        scene.Frames(1);
        Press(WandButton.A);
        // Together with the frame run by Press this makes 60 frames, one second of delta time,
        // after which the shown clock must be about six minutes ahead.
        scene.Frames(59);
        Assert.InRange(ShownTimeAhead.TotalMinutes, 5.5, 6.5);
        Press(WandButton.Y);
        // This second A turns fast time off again, so after Y the next 60 frames leave the clock
        // close to now.
        Press(WandButton.A);
        scene.Frames(60);
        Assert.InRange(ShownTimeAhead.TotalSeconds, -60, 10);
    }

    [Fact]
    public void OneAndTwoStepTheSelectionWithAClickAndStopAtBothEnds()
    {
        scene.Frames(2);
        int last = scene.manager.tleList.Count - 1;
        // One at the first entry cannot step back, so no click plays.
        Assert.DoesNotContain("Click Audio plays", Output(() => Press(WandButton.One)));
        Assert.Equal(scene.Satellite(0).name, ShownNames[1]);
        Assert.True(LightOn(0));

        // There are last + 1 presses but only last steps, since the final press meets the end and
        // makes no click.
        string clicks = Output(() => Enumerable.Range(0, last + 1).ToList().ForEach(_ => Press(WandButton.Two)));
        Assert.Equal(last, Regex.Matches(clicks, "Click Audio plays").Count);
        // At the end the list shows the previous and the selected name, then the blank placeholder
        // and the empty string after the last line break.
        Assert.Equal(new[] { scene.Satellite(last - 1).name, scene.Satellite(last).name, " ", "" }, ShownNames);
        Assert.True(LightOn(last));
        Assert.False(LightOn(last - 1));

        Assert.Contains("Click Audio plays", Output(() => Press(WandButton.One)));
        Assert.Equal(scene.Satellite(last - 1).name, ShownNames[1]);
        Assert.True(LightOn(last - 1));
        Assert.False(LightOn(last));
    }

    [Fact]
    public void RotatorReceivesTheSelectionsLookAnglesEverySecond()
    {
        scene.Frames(2);
        string command = null;
        Assert.True(SpinWait.SpinUntil(() =>
        {
            // The list is read under its own lock, as commands may be added while it is read.
            lock (scene.rotator.Commands)
            {
                command = scene.rotator.Commands.LastOrDefault();
                return scene.rotator.Commands.Count >= 2;
            }
        }, 5000));
        // Both angles must have three integer digits and one decimal with a dot, even though the
        // thread culture writes decimal commas.
        Match angles = Regex.Match(command, @"^(\d{3}\.\d);(-?\d{3}\.\d)$");
        Assert.True(angles.Success, command);
        Assert.Equal(scene.manager.Azimuth, double.Parse(angles.Groups[1].Value, CultureInfo.InvariantCulture), 0.2);
        Assert.Equal(scene.manager.Elevation, double.Parse(angles.Groups[2].Value, CultureInfo.InvariantCulture), 0.2);

        Host.Quit();
        // The first wait lets any send already under way finish; the second covers more than one
        // period, so any command sent after quitting would show up.
        Thread.Sleep(500);
        int sent = scene.rotator.Commands.Count;
        Thread.Sleep(1200);
        Assert.Equal(sent, scene.rotator.Commands.Count);
    }

    [Fact]
    public void IssLogsItsLookAnglesOnlyAtOrAboveMinElevation()
    {
        scene.iss.minElevation = -90;
        Match angles = Regex.Match(Output(() => scene.Frames(1)), @"ISS Azimuth: (\S+) Elevation: (\S+)");
        // The parse uses the French culture, so the logged numbers must be written in that
        // culture's format.
        Assert.InRange(double.Parse(angles.Groups[1].Value), 0, 360);
        Assert.InRange(double.Parse(angles.Groups[2].Value), -90, 90);
        scene.iss.minElevation = 90;
        Assert.DoesNotContain("ISS Azimuth", Output(() => scene.Frames(1)));
    }

    [Fact]
    public void SpawnerMakesANamedSphereForEachSatelliteAtItsOrbitRadius()
    {
        scene.Frames(1);
        GameObject[] spheres = scene.Spheres();
        // The file holds three lines per satellite, so the sphere count is a third of its lines.
        Assert.Equal(File.ReadAllLines(scene.spawner.tleFilePath).Length / 3, spheres.Length);
        Assert.InRange(spheres.Single(s => s.name == "ISS (ZARYA)").transform.position.magnitude, 1050, 1080);
    }

    [Fact]
    public void SpawnerSkipsGroupsWithShortLinesOrWrongLineNumbersAndPutsAPolarOrbitOverThePole()
    {
        string[] iss = File.ReadAllLines(scene.spawner.tleFilePath).Take(3).ToArray();
        // Formatted with the invariant culture so that the numbers keep their dots under the
        // French thread culture.
        string polar = FormattableString.Invariant($"2 99999 {90,8:F4} {0,8:F4} 0000000 {0,8:F4} {90,8:F4} {15,11:F8}000010");
        scene.spawner.tleFilePath = Path.Combine(Application.dataPath, "test.txt");
        // The first group has a 60-character line, the second has its two lines swapped, and only
        // the third is valid.
        File.WriteAllLines(scene.spawner.tleFilePath, new[] { "SHORT", iss[1].Substring(0, 60), iss[2], "SWAPPED", iss[2], iss[1], "POLAR", iss[1], polar });
        string log = Output(() => scene.Frames(1));
        Assert.Contains("Invalid TLE format: line 1 or 2 or 3 does not contain enough characters", log);
        Assert.Contains("Invalid TLE format: first character of lines 1 and/or 2 in group 2 is invalid", log);
        Vector3 position = scene.Spheres().Single().transform.position;
        Assert.Equal("POLAR", scene.Spheres().Single().name);
        // A y part above 0.99 of the length puts the sphere almost straight along the y axis.
        Assert.True(position.y / position.magnitude > 0.99);
    }

    [Fact]
    public void DipoleBuildsItsRadiationPatternMeshEveryFrame()
    {
        scene.Frames(1);
        Mesh mesh = scene.antenna.GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;
        Assert.Equal(5001, vertices.Length);
        // Six indices a cell, which is two triangles, over 100 by 49 cells.
        Assert.Equal(6 * 100 * 49, mesh.triangles.Length);
        Assert.Equal(5000, mesh.triangles.Max());
        Assert.Equal(new[] { 0, 1, 2 }, mesh.triangles.Take(3));
        Assert.NotEqual(0, mesh.triangles.Last());
        Assert.Contains(vertices, v => v.magnitude > 0);
        scene.Frames(1);
        // Each frame assigns a new vertex array instead of filling the old one.
        Assert.NotSame(vertices, mesh.vertices);
    }

    [Fact]
    public void LoggerAppendsTimestampedLinesToLogTxtUnderDataPath()
    {
        scene.Frames(1);
        scene.manager.GetComponent<Logger>().Log("second line");
        string path = Path.Combine(Application.dataPath, "log.txt");
        // Read and write sharing keeps the open from failing if the file is still held open for
        // writing.
        string[] lines = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd().Split('\n');
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d: SampleUsage script started$", lines[0]);
        Assert.EndsWith(": second line", lines[1]);
    }

    [Fact]
    public void BoardTurnsTowardItsLookTargetAndFollowsTheSelectionUntilWithinStoppingDistance()
    {
        scene.Frames(2);
        Transform board = scene.board.transform, selected = scene.Satellite(0).transform;
        Vector3 before = board.position, toLookTarget = (scene.wand.transform.position - before).normalized;
        float facing = Vector3.Dot(board.forward, toLookTarget);
        scene.Frames(1);
        // In one frame of 1/60 s the board closes the gap by 5/60, which is 5 units a second.
        Assert.Equal(Vector3.Distance(before, selected.position) - 5f / 60, Vector3.Distance(board.position, selected.position), 4);
        // The board must turn toward the look target but not fully in one frame.
        Assert.InRange(Vector3.Dot(board.forward, toLookTarget), facing + 0.0001f, 0.999f);
        scene.Frames(60);
        Assert.InRange(Vector3.Distance(board.position, selected.position), 0, 0.01f);
        Vector3 stopped = board.position;
        scene.Frames(1);
        // Once within stopping distance the board no longer moves.
        Assert.Equal(stopped, board.position);
    }

    [Fact]
    public void PointerMarksTheRaysHitOnASatelliteElseRaycastDistanceAhead()
    {
        scene.Frames(2);
        Transform marker = scene.marker.transform;
        LineRenderer line = scene.wand.GetComponent<LineRenderer>();
        Vector3 aimed = scene.Satellite(1).transform.position;
        scene.Aim(aimed);
        scene.Frames(1);
        // The raycast hits the sphere's surface, which here lies 0.5 times an x scale of 0.03 from
        // the satellite's centre.
        Assert.Equal(0.5f * 0.03f, Vector3.Distance(marker.position, aimed), 4);
        Assert.Equal(marker.position, line.GetPosition(1));
        // Aiming straight up misses every satellite, so the marker ends at the full raycast
        // distance of 100.
        scene.Aim(scene.wand.transform.position + new Vector3(0, 1, 0));
        scene.Frames(1);
        Assert.Equal(100, Vector3.Distance(marker.position, scene.wand.transform.position), 3);
        Assert.Equal(marker.position, line.GetPosition(1));
    }

    [Fact]
    public void LabelShowsTheSatellitesNameWhileOnlyThePointerIsInIt()
    {
        scene.Frames(2);
        GameObject satellite = scene.Satellite(0), label = satellite.transform.Find("Label").gameObject;
        Collider pointer = scene.marker.GetComponent<Collider>(), other = new GameObject("Other").AddComponent<Collider>();
        Assert.False(label.activeSelf);
        Assert.Equal(satellite.name, label.GetComponent<Canvas>().GetComponentInChildren<Text>().text);
        // A collider other than the pointer changes nothing, on entry or on exit.
        satellite.SendMessage("OnTriggerEnter", other);
        Assert.False(label.activeSelf);
        satellite.SendMessage("OnTriggerEnter", pointer);
        Assert.True(label.activeSelf);
        satellite.SendMessage("OnTriggerExit", other);
        Assert.True(label.activeSelf);
        satellite.SendMessage("OnTriggerExit", pointer);
        Assert.False(label.activeSelf);
    }

    [Fact]
    public void WandCollectsASatelliteOnceAndItFliesToTheWandWithAHitSound()
    {
        scene.Frames(2);
        GameObject satellite = scene.Satellite(0);
        Collider wandTip = scene.player.GetComponent<Collider>();
        string sound = Output(() =>
        {
            satellite.SendMessage("OnTriggerEnter", wandTip);
            // The second entry must not make a second flying copy, which Single would catch.
            satellite.SendMessage("OnTriggerEnter", wandTip);
            scene.Frames(1);
        });
        Assert.False(satellite.GetComponent<MeshRenderer>().enabled);
        Assert.False(satellite.GetComponent<SphereCollider>().enabled);
        Assert.False(satellite.transform.Find("Label").GetComponent<Canvas>().enabled);
        GameObject flying = Host.Objects.Single(o => o.name == "SatToWand(Clone)");
        // The audio prints the pitch with two decimals in the French culture, and float.Parse
        // reads it back in the same culture.
        Assert.InRange(float.Parse(Regex.Match(sound, @"SatToWand\(Clone\) plays hit sound at pitch (\S+)").Groups[1].Value), 0.5f, 1.5f);

        float start = Vector3.Distance(flying.transform.position, scene.wand.transform.position);
        scene.Frames(30);
        // After 30 frames, half a second, the copy must have covered about half its distance to
        // the wand.
        Assert.InRange(Vector3.Distance(flying.transform.position, scene.wand.transform.position) / start, 0.45f, 0.55f);
        scene.Frames(40);
        Assert.Null(GameObject.Find("SatToWand(Clone)"));
    }

    [Fact]
    public void LerpPositionEasesTowardItsTarget()
    {
        scene.Frames(1);
        // Each frame moves the object 0.5/60 of the remaining gap toward a target at height 2, so
        // the first frame gives 2 × 0.5/60, about 0.0167.
        Assert.Equal(2 * 0.5f / 60, scene.lerp.transform.position.y, 5);
        scene.Frames(59);
        // After 60 such frames the gap shrinks by (1 - 0.5/60)^60, about 0.605, which leaves a
        // height of about 0.789.
        Assert.Equal(2 * (1 - Math.Pow(1 - 0.5 / 60, 60)), scene.lerp.transform.position.y, 3);
    }
}
