// The program's start: builds the scene, runs the player loop at Application.targetFrameRate, and applies
// the user's commands from stdin between frames. The end of input quits like `quit`.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class HostProgram
{
    public static void Main()
    {
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Scene.Build();
        EngineLoop.RunFrames(1);
        while (EngineLoop.Running)
        {
            int frames = 1;
            if (lines.TryTake(out string command)) frames = Commands.Apply(command, Console.Out);
            else if (lines.IsCompleted) Application.Quit();
            EngineLoop.RunFrames(frames);
        }
    }
}
