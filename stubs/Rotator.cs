// Stand-in for the antenna rotator on the serial line (a device): a pseudo-terminal from libc whose device path
// RotatorController opens as its serial port; the rotator reads the other end and prints and keeps each command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

public class Rotator
{
    [DllImport("libc")] static extern int posix_openpt(int flags);
    [DllImport("libc")] static extern int grantpt(int fd);
    [DllImport("libc")] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);

    public readonly string DevicePath;
    public readonly List<string> Commands = new List<string>();
    readonly SafeFileHandle device;

    public Rotator()
    {
        int master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
        grantpt(master);
        unlockpt(master);
        DevicePath = Marshal.PtrToStringAnsi(ptsname(master));
        // Holding the device open keeps the terminal up before the port opens and after it closes.
        device = File.OpenHandle(DevicePath, FileMode.Open, FileAccess.ReadWrite);
        var terminal = new FileStream(new SafeFileHandle(master, true), FileAccess.Read, 1);
        new Thread(() => Receive(terminal)) { IsBackground = true }.Start();
    }

    void Receive(Stream terminal)
    {
        var command = new StringBuilder();
        for (int b; (b = terminal.ReadByte()) >= 0;)
        {
            if (b != '\r')
            {
                command.Append((char)b);
                continue;
            }
            Console.WriteLine("Rotator received: " + command);
            lock (Commands)
            {
                Commands.Add(command.ToString());
            }
            command.Clear();
        }
    }
}
