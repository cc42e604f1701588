// Drives the example host as its user does: a scene started with `dotnet example.dll SCENE`, commands
// written to its standard input and what it prints read back.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

sealed class Host
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public Host(string scene, string port = null)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        start.ArgumentList.Add(scene);
        if (port != null)
        {
            start.Environment["SERIAL_PORT"] = port;
        }
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output
    {
        get { lock (output) return output.ToString(); }
    }

    public void Send(params string[] commands)
    {
        foreach (string command in commands)
        {
            process.StandardInput.WriteLine(command);
        }
        process.StandardInput.Flush();
    }

    /// <summary>Sends the command until the host has printed the text, for at most five seconds.</summary>
    public bool WaitFor(string text, string command)
    {
        for (int tries = 0; tries < 100 && !Output.Contains(text); tries++)
        {
            Send(command);
            Thread.Sleep(50);
        }
        return Output.Contains(text);
    }

    /// <summary>Ends the input and returns all that the host printed once it has stopped.</summary>
    public string Finish()
    {
        process.StandardInput.Close();
        process.WaitForExit();
        return Output;
    }

    public static string Run(string scene, params string[] commands)
    {
        var host = new Host(scene);
        host.Send(commands);
        return host.Finish();
    }

    /// <summary>The lines that `show NAME` printed, in order.</summary>
    public static string[] Shown(string output, string name) =>
        output.Split('\n').Where(line => line.StartsWith(name + ": position")).ToArray();

    /// <summary>The position or euler angles in a `show` line.</summary>
    public static Vector3 Part(string shown, string part)
    {
        float[] n = Regex.Match(shown, part + @" \(([^)]*)\)").Groups[1].Value.Split(", ")
            .Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(n[0], n[1], n[2]);
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"{actual} is not near {expected}");

    /// <summary>The game time of the last printed line that ends with that text.</summary>
    public static float When(string output, string text) => float.Parse(Regex.Matches(output,
        @"^t=(\S+) " + Regex.Escape(text) + "\r?$", RegexOptions.Multiline).Last().Groups[1].Value, CultureInfo.InvariantCulture);
}
