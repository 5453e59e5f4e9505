/*
 * Start opens an appending writer on logFileName under the application's data folder, and the
 * writer is closed on destroy. Log prefixes local time and flushes each line; messages sent before
 * Start, or after the open has thrown, are silently dropped.
 */
using System;
using System.IO;
using UnityEngine;

public class Logger : MonoBehaviour
{
    public string logFileName = "log.txt";
    private StreamWriter logStreamWriter;

    void Start()
    {
        string logFilePath = Path.Combine(Application.dataPath, logFileName);
        logStreamWriter = new StreamWriter(logFilePath, true);
        Debug.Log("Writing log to: " + logFilePath);
    }

    void OnDestroy()
    {
        if (logStreamWriter != null)
        {
            logStreamWriter.Close();
        }
    }

    public void Log(string message)
    {
        if (logStreamWriter == null)
        {
            return;
        }

        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        logStreamWriter.WriteLine(timestamp + ": " + message);
        logStreamWriter.Flush();
    }
}
