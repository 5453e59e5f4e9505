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

    void Start()
    {
        // Open the serial port
        serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
        serialPort.Open();

        // Start a new thread to send serial commands
        Thread thread = new Thread(SendSerialCommands);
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
        while (true)
        {
            // Send the serial command to the rotator controller
            string command = string.Format("{0:000.0};{1:000.0}\r", azimuth, elevation);
            serialPort.Write(command);
            Thread.Sleep(1000);
        }
    }

    void OnDestroy()
    {
        // Close the serial port when the script is destroyed
        serialPort.Close();
    }
}
