// The start: plays the host's part around the scripts in src/ (the scene is built in Scene), runs frames at the
// scripts' 60 a second, plays the user's wand presses and the physics' trigger events, and prints what they did.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TiltFive;
using UnityEngine;

// The data folder is also the log folder, so the Logger's log.txt lands there, and the last step
// reads it back through Application.dataPath.
var scene = new Scene(Scene.DataFolder());
// This is the running total of frames. Only Run advances it, so each printed frame number counts
// every frame run since the start.
int frame = 0;
const float kilometre = 0.00015696124f; // SatelliteManager's scale of a kilometre on the board

void Run(int frames, string step)
{
    scene.Frames(frames);
    frame += frames;
    Console.WriteLine($"-- frame {frame}: {step}");
}

// Input.Press only marks the button. TryGetButtonDown reports it down once and clears it, so the
// single frame that Run(1) gives is when a script sees the press. A button nobody reads in that
// frame stays marked.
void Press(WandButton button, string step)
{
    TiltFive.Input.Press(button);
    Run(1, "wand " + button + " pressed: " + step);
}

void ShowTracker()
{
    Console.WriteLine("   canvas: " + string.Join(" | ", scene.texts.Select(t => t.text.Trim().Replace("\n", " / "))));
    Console.WriteLine($"   selected look angles: azimuth {scene.manager.Azimuth:F2}, elevation {scene.manager.Elevation:F2}");
    // Child 0 of the Earth clone is its Atmosphere, so satellite i is child i + 1 and there are
    // childCount - 1 satellites. A satellite counts as lit when its "Spot Light" child is active.
    var lit = Enumerable.Range(0, scene.Earth.transform.childCount - 1).Select(scene.Satellite).Where(s => s.transform.Find("Spot Light").gameObject.activeSelf);
    Console.WriteLine("   spot lights on: " + string.Join(", ", lit.Select(s => s.name)));
    Console.WriteLine($"   board at {scene.board.transform.position}, {Vector3.Distance(scene.board.transform.position, scene.board.GetComponent<BoardLook>().followTarget.transform.position):F3} from the selection");
}

// Host.Frame builds its script list when the frame begins, so scripts on objects cloned during the
// first frame's Start calls only start in the second frame.
Run(2, "tracker started");
ShowTracker();
Console.WriteLine($"   the Earth at {scene.Earth.transform.position}, scale {scene.Earth.transform.localScale.x:F4}");
for (int i = 0; i < scene.manager.tleList.Count; i++)
{
    GameObject satellite = scene.Satellite(i);
    float radius = Vector3.Distance(satellite.transform.position, scene.Earth.transform.position);
    // Dividing by the kilometre scale turns board units into kilometres; for example, 0.0015696124
    // units prints as 10 km.
    Console.WriteLine($"   {satellite.name}: {radius:F4} from the Earth's centre ({radius / kilometre:F0} km) at {satellite.transform.position}");
}
Vector3 issBefore = scene.Satellite(0).transform.position;
// At 60 frames a second, 30 frames are half a second of scene time.
Run(30, "half a second on");
Console.WriteLine($"   ISS moved {Vector3.Distance(issBefore, scene.Satellite(0).transform.position) / kilometre:F2} km");
ShowTracker();

Press(WandButton.Two, "next satellite");
ShowTracker();
Press(WandButton.One, "previous satellite");
ShowTracker();
Press(WandButton.A, "fast time on");
// These 59 frames plus the press frame make 60, one second of scene time.
Run(59, "a second of fast time");
ShowTracker();
Press(WandButton.Y, "clock back to now");
Press(WandButton.A, "fast time off");
ShowTracker();

GameObject target = scene.Satellite(1);
// Aim only turns the wand; RaycastMove moves the pointer during the next frame.
scene.Aim(target.transform.position);
Run(1, "wand pointed at " + target.name);
Console.WriteLine($"   pointer at {scene.marker.transform.position}, {Vector3.Distance(scene.marker.transform.position, target.transform.position):F4} from its centre; line {scene.wand.GetComponent<LineRenderer>().GetPosition(0)} to {scene.wand.GetComponent<LineRenderer>().GetPosition(1)}");
scene.Aim(scene.wand.transform.position + new Vector3(0, 1, 0));
Run(1, "wand pointed up at nothing");
Console.WriteLine($"   pointer at {scene.marker.transform.position}, {Vector3.Distance(scene.marker.transform.position, scene.wand.transform.position):F1} ahead of the wand");

GameObject label = target.transform.Find("Label").gameObject;
// SendMessage calls the handler on every script of the satellite straight away, as physics would.
// No frame runs, so only what the handler itself changes shows.
target.SendMessage("OnTriggerEnter", scene.marker.GetComponent<Collider>());
Console.WriteLine($"   pointer enters {target.name}: label '{label.GetComponent<Canvas>().GetComponentInChildren<UnityEngine.UI.Text>().text}' shown: {label.activeSelf}");
target.SendMessage("OnTriggerExit", scene.marker.GetComponent<Collider>());
Console.WriteLine($"   pointer leaves {target.name}: label shown: {label.activeSelf}");

Console.WriteLine($"   wand touches {target.name}:");
// This time the collider is the wand tip's, tagged "Player".
target.SendMessage("OnTriggerEnter", scene.player.GetComponent<Collider>());
Console.WriteLine($"   {target.name} shown: {target.GetComponent<MeshRenderer>().enabled}, collider on: {target.GetComponent<SphereCollider>().enabled}, label on: {label.GetComponent<Canvas>().enabled}");
for (int step = 0; step < 4; step++)
{
    Run(20, "collected satellite flying to the wand");
    // GameObject.Find sees only active objects in the scene, so null means the flying copy is
    // gone.
    GameObject flying = GameObject.Find("SatToWand(Clone)");
    Console.WriteLine(flying == null ? "   it reached the wand and is gone" : $"   it is at {flying.transform.position}, {Vector3.Distance(flying.transform.position, scene.wand.transform.position):F3} from the wand");
}

for (int press = 1; press <= 6; press++)
{
    // Each press costs one frame and the next Run one more, so the spawned satellites are in place
    // before the count is printed.
    Press(WandButton.T5, "load a fifth of the active list");
    Run(1, "spawned");
    Console.WriteLine("   canvas: " + scene.texts[2].text.Replace("\n", " / ") + $", {scene.Earth.transform.childCount - 1} satellites under the Earth");
}
ShowTracker();

// For one frame any elevation passes the ISS script's limit; afterwards the limit is set to 90.
scene.iss.minElevation = -90;
Run(1, "ISS look angles logged at any elevation");
scene.iss.minElevation = 90;

Console.WriteLine("   spawner's satellites:");
foreach (GameObject sphere in scene.Spheres())
{
    Console.WriteLine($"   {sphere.name} at {sphere.transform.position}, {sphere.transform.position.magnitude:F0} from the origin");
}
Console.WriteLine($"   dipole pattern mesh: {scene.antenna.GetComponent<MeshFilter>().mesh.vertices.Length} vertices, {scene.antenna.GetComponent<MeshFilter>().mesh.triangles.Length / 3} triangles");
Console.WriteLine($"   lerping object at {scene.lerp.transform.position}, heading to {scene.lerp.targetPosition}");

// The rotator reads the pseudo-terminal on its own background thread, so the main thread waits for
// the commands written so far to arrive.
Thread.Sleep(1100);
// Receive adds to Commands under this same lock from that thread.
lock (scene.rotator.Commands)
{
    Console.WriteLine($"   rotator commands so far: {string.Join(" ", scene.rotator.Commands)}");
}
Console.WriteLine("   log file:");
using (var log = new StreamReader(new FileStream(Path.Combine(Application.dataPath, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
{
    Console.WriteLine("   " + log.ReadToEnd().Trim().Split('\n').Last());
}

// As the engine does at quit: OnDestroy closes the log, stops the rotator's sender thread and closes the serial port.
Host.Quit();
