using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player per test, with its persistent-data folder, working folder and bus files in a temp folder.</summary>
public abstract class TestScene : IDisposable
{
    protected readonly string Folder = Directory.CreateTempSubdirectory("program-test-").FullName;
    private readonly string previousDirectory = Environment.CurrentDirectory;
    private readonly List<Application.LogCallback> logHandlers = new List<Application.LogCallback>();
    protected string RxFile => Path.Combine(Folder, "rx.txt");
    protected string TxFile => Path.Combine(Folder, "tx.txt");
    protected string SaveFile => Path.Combine(Folder, "data", "save.json");

    protected TestScene()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Folder, "data"));
        Environment.SetEnvironmentVariable("PCAN_RX_FILE", RxFile);
        Environment.SetEnvironmentVariable("PCAN_TX_FILE", TxFile);
        Environment.CurrentDirectory = Folder;
    }

    /// <summary>The host's scene, started: save.json loaded and the CAN start-up sequence sent.</summary>
    protected void StartProgram()
    {
        Scene.Build();
        RunUntil(() => TxLines().Length >= 6);
    }

    protected static void Run(int frames) => EngineLoop.RunFrames(frames);

    protected static void RunUntil(Func<bool> condition, double seconds = 5)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds) EngineLoop.RunFrames(1);
        Assert.True(condition(), "condition not reached");
    }

    /// <summary>The messages logged from here to the end of the test, of one type or of any.</summary>
    protected List<string> Logged(LogType? type = null)
    {
        var messages = new List<string>();
        Application.LogCallback log = (message, _, logType) => { if (type == null || logType == type) messages.Add(message); };
        Application.logMessageReceivedThreaded += log;
        logHandlers.Add(log);
        return messages;
    }

    protected string[] TxLines() => File.Exists(TxFile) ? File.ReadAllLines(TxFile) : Array.Empty<string>();

    protected void Click(string name) => Command("click " + name);

    protected static T Find<T>(string name) => Commands.Find(name, TextWriter.Null).GetComponent<T>();

    protected static bool IsActive(string name) => Commands.Find(name, TextWriter.Null) != null;

    /// <summary>The host's commands, one a line.</summary>
    protected void Enter(params string[] lines)
    {
        foreach (string line in lines) Command(line);
    }

    protected static string SpyText => SpyManager.instance.CurrentText;

    /// <summary>One of the host's input commands, and the frames it asks for.</summary>
    protected string Command(string line)
    {
        var output = new StringWriter();
        Run(Commands.Apply(line, output));
        return output.ToString();
    }

    protected string Show()
    {
        var output = new StringWriter();
        Commands.Show(output);
        return output.ToString();
    }

    /// <summary>Frames for the bus: hex ID and the data bytes.</summary>
    protected void AppendFrames(params (uint id, byte[] data)[] frames) =>
        File.AppendAllLines(RxFile, frames.Select(f => $"{f.id:X} {string.Join(" ", f.data.Select(b => b.ToString("X2")))}"));

    /// <summary>Little-endian u16 values, then the extra bytes.</summary>
    protected static byte[] U16(int[] values, params byte[] tail) =>
        values.SelectMany(v => new[] { (byte)(v & 0xFF), (byte)(v >> 8) }).Concat(tail).ToArray();

    public void Dispose()
    {
        EngineLoop.Reset();
        logHandlers.ForEach(log => Application.logMessageReceivedThreaded -= log);
        Environment.CurrentDirectory = previousDirectory;
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
