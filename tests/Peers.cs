/*
 * Test harness for running this repository's programs as separate dotnet processes and reading
 * their standard output line by line. ChildProcess collects lines on a background thread under a
 * lock. Its WaitFor keeps a cursor, so successive waits move forward through the output and never
 * match the same line twice. Peer starts the example program with a prepared save file, and adds
 * Shows and Board, which send commands and read the replies. Servers is the xunit collection
 * fixture that starts the stub servers once and points UNITY_HOSTS at them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>A program of this repository run as its own process, its output collected.</summary>
public class ChildProcess : IDisposable
{
    /// <summary>
    /// BaseDirectory ends in a separator. Trimming it makes GetDirectoryName return the parent: for
    /// "…/tests/bin/Debug/net10.0/", Config is "Debug" and Root is four levels up, the repository.
    /// </summary>
    static readonly string Bin = AppContext.BaseDirectory.TrimEnd('/');
    static readonly string Config = Path.GetFileName(Path.GetDirectoryName(Bin));
    static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../.."));

    readonly System.Diagnostics.Process process;
    readonly List<string> lines = new List<string>();
    /// <summary>
    /// Index of the first line the next WaitFor may match. Only WaitFor advances it; Shows and
    /// Board search from their own start points.
    /// </summary>
    int mark;

    public ChildProcess(string project, string assembly, string args, Dictionary<string, string> env)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(Root, project, "bin", Config, "net10.0", assembly + ".dll") + " " + args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        foreach (var kv in env) start.Environment[kv.Key] = kv.Value;
        process = System.Diagnostics.Process.Start(start);
        // Runs on another thread, hence the lock. The null Data that ends the stream is skipped.
        process.OutputDataReceived += (o, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (lines) return string.Join("\n", lines); } }

    public void Send(string command) { process.StandardInput.WriteLine(command); }

    /// <summary>Waits for a line, from the last one this found on, that contains the text.</summary>
    public bool WaitFor(string text, float seconds = 10)
    {
        int at = Find(text, mark, seconds);
        if (at >= 0) mark = at + 1;
        return at >= 0;
    }

    /// <summary>The index of the first line from the given one on that contains the text, or -1.</summary>
    protected int Find(string text, int from, float seconds)
    {
        // The do-while scans at least once, so a zero timeout still checks the lines already
        // received.
        var end = DateTime.UtcNow.AddSeconds(seconds);
        do
        {
            lock (lines)
                for (int i = from; i < lines.Count; i++)
                    if (lines[i].Contains(text)) return i;
            Thread.Sleep(50);
        } while (DateTime.UtcNow < end);
        return -1;
    }

    protected int Count { get { lock (lines) return lines.Count; } }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree. A process that has already exited throws
        // InvalidOperationException, which is ignored.
        try { process.Kill(true); } catch (InvalidOperationException) { }
        process.WaitForExit(5000);
    }
}

/// <summary>The server stand-in on ports of the tests' own, shared by the network tests.</summary>
public sealed class Servers : IDisposable
{
    public const string Hosts = "203.0.113.10=127.0.0.1:14040,game-service.example=127.0.0.1:18080,tournament.example=127.0.0.1:18080";
    public readonly ChildProcess Process;

    public Servers()
    {
        // The two arguments are the master and web ports named in Hosts.
        Process = new ChildProcess("stubs/Servers", "Servers", "14040 18080", new Dictionary<string, string>());
        Assert.True(Process.WaitFor("master server on", 20));
        // Set after the servers are ready, so scenes in this process resolve the service names to
        // the stubs.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", Hosts);
    }

    public void Dispose() { Process.Dispose(); }
}

/// <summary>
/// xunit makes one Servers for the whole collection and injects it into constructors that ask for
/// it, such as TournamentTests.
/// </summary>
[CollectionDefinition("Servers")]
public class ServersCollection : ICollectionFixture<Servers> { }

/// <summary>An example process: one peer, with a main user of its own.</summary>
public sealed class Peer : ChildProcess
{
    /// <summary>
    /// An empty natStatus is still passed as a variable, so the child never inherits one from the
    /// test process.
    /// </summary>
    public Peer(string scene, string user, string natStatus = "")
        : base("example", "Example", scene, new Dictionary<string, string>
        {
            { "UNITY_HOSTS", Servers.Hosts },
            { "UNITY_NAT_STATUS", natStatus },
            { "UNITY_PREFS", Prefs(user) },
        })
    {
        Assert.True(WaitFor("Scene loaded: " + scene, 20));
    }

    /// <summary>
    /// Builds a save in this process's PlayerPrefs, cleared first so only this user is in it. It
    /// then copies saveDoc into a temporary JSON file whose path the child receives as UNITY_PREFS.
    /// </summary>
    static string Prefs(string user)
    {
        PlayerPrefs.DeleteAll();
        var users = new UserContainer();
        users.Users.Add(new User { name = user, main = true });
        users.Save();
        string file = Path.GetTempFileName();
        File.WriteAllText(file, JsonSerializer.Serialize(new Dictionary<string, string> { { "saveDoc", PlayerPrefs.GetString("saveDoc") } }));
        return file;
    }

    /// <summary>Asks for an object until it shows the text.</summary>
    public bool Shows(string path, string text, float seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            // Taking the count before sending means only lines printed after this request can
            // match. Each request waits 0.3 seconds before it is sent again.
            int from = Count;
            Send("show " + path);
            if (Find(path + ": " + text, from, 0.3f) >= 0) return true;
        }
        return false;
    }

    /// <summary>The board as the peer prints it.</summary>
    public string Board()
    {
        int from = Count;
        Send("board");
        // The printout begins with a "phase" line. Waiting for a "6  " line after it ensures the
        // rows have arrived before nine lines are cut from the output. Line indices match the list
        // because received lines contain no line breaks.
        int at = Find("phase ", from, 10);
        Assert.True(at >= 0);
        Assert.True(Find("6  ", at, 5) >= 0);
        return string.Join("\n", Output.Split('\n').Skip(at).Take(9));
    }
}
