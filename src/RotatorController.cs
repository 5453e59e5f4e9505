using System.Globalization;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

/// <summary>
/// Polls the selected satellite's look angles each frame and sends them to a rotator once a second
/// from a background thread.
/// </summary>
public class RotatorController : MonoBehaviour
{
    public string portName = "COM3";
    public int baudRate = 9600;
    public Parity parity;
    public int dataBits = 8;
    public StopBits stopBits = StopBits.One;
    public SatelliteManager satelliteManager;

    private double azimuth = 0;
    private double elevation = 0;

    private SerialPort serialPort;
    private Thread thread;
    private readonly ManualResetEvent stopSending = new ManualResetEvent(false);

    void Start()
    {
        // Open the serial port
        serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
        serialPort.Open();

        // Start a new thread to send serial commands
        thread = new Thread(SendSerialCommands);
        thread.Start();
    }

    void Update()
    {
        // Unity objects may only be read on the main thread, so the values are copied into plain
        // fields for the sender thread.
        azimuth = satelliteManager.Azimuth;
        elevation = satelliteManager.Elevation;
    }

    void SendSerialCommands()
    {
        while (!stopSending.WaitOne(0))
        {
            // Send the serial command to the rotator controller
            string command = string.Format(CultureInfo.InvariantCulture, "{0:000.0};{1:000.0}\r", azimuth, elevation);
            serialPort.Write(command);
            stopSending.WaitOne(1000);
        }
    }

    void OnDestroy()
    {
        // Stop the sender thread, then close the serial port when the script is destroyed
        stopSending.Set();
        thread?.Join();
        serialPort.Close();
    }
}
