/*
 * Starts a built helper program under dotnet with each argument quoted and collects its standard
 * output lines. The constructor blocks until a line starting with "listening" appears or the
 * output ends. Lines arrive on a background thread, so every access to the list takes its lock.
 * Tests then poll Printed and must dispose the object to end the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

/// <summary>
/// Runs one of the stand-ins of stubs/, as built with the tests, until it is disposed.
/// </summary>
public sealed class StubProcess : IDisposable
{
    private static readonly string TestFolder = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string Root = Path.GetFullPath(Path.Combine(TestFolder, "..", "..", "..", ".."));

    private readonly Process process;
    private readonly List<string> output = new List<string>();
    private readonly ManualResetEvent listening = new ManualResetEvent(false);

    public StubProcess(string project, params string[] args)
    {
        // The configuration is the name of the test output folder's parent, for example Debug when
        // tests run from bin/Debug/<framework>.
        string configuration = new DirectoryInfo(TestFolder).Parent.Name;
        string program = Path.Combine(Root, "stubs", project, "bin", configuration, "net10.0", project + ".dll");
        process = new Process
        {
            StartInfo = new ProcessStartInfo("dotnet", String.Join(" ", new[] { program }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            }
        };
        process.OutputDataReceived += (sender, e) =>
        {
            // Null data means the output has closed; waking the constructor lets the HasExited
            // check report a program that quit before listening.
            if (e.Data == null)
                listening.Set();
            else
                lock (output)
                {
                    output.Add(e.Data);
                    if (e.Data.StartsWith("listening"))
                        listening.Set();
                }
        };
        process.Start();
        process.BeginOutputReadLine();
        if (!listening.WaitOne(TimeSpan.FromSeconds(30)) || process.HasExited)
            throw new InvalidOperationException(project + " did not start: " + Output);
    }

    public string Output
    {
        get { lock (output) return String.Join("\n", output); }
    }

    /// <summary>Waits a few seconds for the stand-in to print a line holding the text.</summary>
    public bool Printed(string text)
    {
        // Polls at most 50 times, 100 ms apart, so it waits about five seconds.
        for (int i = 0; i < 50 && !Output.Contains(text); i++)
            Thread.Sleep(100);
        return Output.Contains(text);
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        // Also waits after Kill so the process is gone before the test continues.
        process.WaitForExit();
    }
}
