// The chain scene's jobs, each driven through the example host with the serial device's stand-in.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Threading;
using Xunit;
using static Host;

public class ChainTests
{
    /// <summary>
    /// Sprocket radii in metres (22.905 mm for the drive, 60.7 mm for the second), which turn chain
    /// travel into angles.
    /// </summary>
    const float r1 = 22.905001f / 1000f, r2 = 60.7f / 1000f;

    /// <summary>stubs/serial-device.sh on a pseudo-terminal of its own.</summary>
    sealed class Device
    {
        /// <summary>
        /// Each device gets a new path, so tests never share a port.
        /// </summary>
        public readonly string Port = Path.Combine(Path.GetTempPath(), "chain-" + Guid.NewGuid().ToString("N"));
        readonly Process process;

        public Device()
        {
            var start = new ProcessStartInfo("bash") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/serial-device.sh"));
            start.ArgumentList.Add(Port);
            process = Process.Start(start);
            // Polls for up to 100 × 50 ms = 5 s for the script to create the path, then goes on
            // whether or not it exists.
            for (int tries = 0; tries < 100 && !File.Exists(Port); tries++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// A typed line reaches the game as data from the device.
        /// </summary>
        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>Closes the device and returns all that the game wrote to it.</summary>
        public string Written()
        {
            // Input is closed first so the script can finish; otherwise ReadToEnd would never
            // return.
            process.StandardInput.Close();
            string written = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return written;
        }
    }

    static string Run(Device device, params string[] commands)
    {
        var host = new Host("chain", device.Port);
        host.Send(commands);
        return host.Finish();
    }

    [Fact]
    public void TheDriveTurnsWithTheChainAndEachLinkLiesOnTheLoopPointingAtItsNeighbour()
    {
        string output = Run(new Device(), "run 0.5", "show rp-315 - 20240416", "run 0.5", "show sprocket1", "show rp-315 - 20240416",
            "show CHE35-U_c1_3", "show CHE35-U_c2_4");
        float drive = Part(Shown(output, "sprocket1")[0], "euler").Z;
        // After 1 s of running, 0.1 m of chain has passed: 0.1 / 0.022905 = 4.366 rad, or about
        // 250.1°.
        Assert.Equal(180 / Math.PI * 0.1 / r1 % 360, drive, 0.1);
        // The second sprocket turns 0.05 m of chain over its own radius, the other way round in z.
        float[] second = Shown(output, "rp-315 - 20240416").Select(line => Part(line, "euler").Z).ToArray();
        // 0.05 / 0.0607 rad is about 47.2°. Adding 360 before % keeps the expected angle in [0,
        // 360), like the shown euler.
        Assert.Equal((second[0] - 180 / MathF.PI * 0.05f / r2 + 360) % 360, second[1], 0.05);
        // Link 6 of the loop (c1_3) is on the drive's arc; link 7 (c2_4) is its neighbour.
        Vector3 link = Part(Shown(output, "CHE35-U_c1_3")[0], "position"), next = Part(Shown(output, "CHE35-U_c2_4")[0], "position");
        Assert.Equal(r1, new Vector2(link.X, link.Y).Length(), 0.0002);
        // The direction from the neighbour to the link, raised by 360 and then wrapped so it
        // compares with the euler z.
        float pointing = MathF.Atan2(link.Y - next.Y, link.X - next.X) * 180 / MathF.PI + 360;
        Assert.Equal(pointing % 360, Part(Shown(output, "CHE35-U_c1_3")[0], "euler").Z, 1.5);
    }

    [Fact]
    public void AHandAtTheDriveSendsTheTextOnceAndStopsTheChain()
    {
        var device = new Device();
        // The device must hold exactly "2510", once, even after the second hand arrives. The drive
        // angle must be the same in both shows.
        string output = Run(device, "run 0.5", "move cubeR 0 0.05 0", "run 0.5", "show sprocket1", "run 0.5", "move cubeL 0.05 0 0",
            "run 0.5", "show sprocket1");
        Assert.Equal("2510", device.Written());
        string[] drive = Shown(output, "sprocket1");
        Assert.Equal(drive[0], drive[1]);
    }

    [Fact]
    public void DestroyingTheDriveReleasesThePort()
    {
        var device = new Device();
        // The terminal the port path links to. After Start and OnDestroy run in this process, no
        // descriptor in /proc/self/fd may still point to it, which needs Linux.
        string pty = new FileInfo(device.Port).LinkTarget;
        new UnityEngine.GameObject("rp-315 - 20240416");
        var drive = new UnityEngine.GameObject("sprocket1").AddComponent<NewBehaviourScript>();
        drive.portName = device.Port;
        // The engine's calls at play and at stop.
        foreach (string call in new[] { "Start", "OnDestroy" })
        {
            typeof(NewBehaviourScript).GetMethod(call, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(drive, null);
        }
        Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget == pty);
    }

    [Fact]
    public void ALineFromTheDeviceArrivesAsOnDataReceived()
    {
        var device = new Device();
        var host = new Host("chain", device.Port);
        // Repeats "show sprocket1" until it prints, so the host is running before the device
        // types. Then "run 0.1" is repeated until the message appears; each wait lasts at most 5
        // s.
        Assert.True(host.WaitFor("sprocket1:", "show sprocket1"));
        device.Type("22.5 rpm");
        Assert.True(host.WaitFor("OnDataReceived: 22.5 rpm", "run 0.1"));
        host.Finish();
    }

    [Fact]
    public void HoldingTheLeftButtonOrbitsTheCameraAboutTheTargetsUpAxis()
    {
        // The hand moved first is meant to stop the chain, so the drive's angle, and with it the
        // up axis, stays fixed while the camera turns.
        string output = Run(new Device(), "move cubeL 0 0.05 0", "run 0.1", "show sprocket1", "show Main Camera",
            "mousex 1", "mouse down", "run 0.5", "mouse up", "show Main Camera", "run 0.5", "show Main Camera");
        float drive = Part(Shown(output, "sprocket1")[0], "euler").Z * MathF.PI / 180;
        // The drive's local y axis turned by its z angle: 0° gives (0, 1, 0).
        Vector3 up = new Vector3(-MathF.Sin(drive), MathF.Cos(drive), 0);
        Vector3[] camera = Shown(output, "Main Camera").Select(line => Part(line, "position")).ToArray();
        // The press frame and 30 more turn 5 degrees each; the release frame does not.
        Near(Vector3.Transform(camera[0], Quaternion.CreateFromAxisAngle(up, 31 * 5 * MathF.PI / 180)), camera[1], 0.001f);
        Assert.Equal(camera[1], camera[2]);
    }
}
