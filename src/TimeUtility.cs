/*
 * Groups time helpers: named stopwatches kept in one static dictionary, clocks for seconds since
 * startup, UTC now and Unix milliseconds, text formatting, and absolute differences. A timer must
 * be started before it is stopped, read or removed. Unknown IDs log a warning, and reads of them
 * return NaN.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class TimeUtility
{
    private static readonly Dictionary<string, Stopwatch> timers =
        new Dictionary<string, Stopwatch>();

    public static void StartTimer(string id)
    {
        if (!timers.TryGetValue(id, out _))
        {
            timers[id] = new Stopwatch();
        }

        // Restart sets the time back to zero and runs again, so starting an ID that already exists
        // discards its earlier measurement.
        timers[id].Restart();
    }

    public static void StopTimer(string id)
    {
        if (!timers.TryGetValue(id, out var sw))
        {
            Debug.LogWarning($"[TimeUtility] StopTimer : Timer with ID '{id}' does not exist.");
            return;
        }

        sw.Stop();
    }

    public static double GetTimerElapsedMs(string id)
    {
        if (!timers.TryGetValue(id, out var sw))
        {
            Debug.LogWarning(
                $"[TimeUtility] GetTimerElapsedMs : Timer with ID '{id}' does not exist."
            );
            return double.NaN;
        }

        // A stopped timer keeps returning the time up to its stop, while a running one returns the
        // time so far.
        return sw.Elapsed.TotalMilliseconds;
    }

    public static void RemoveTimer(string id)
    {
        if (!timers.Remove(id))
        {
            Debug.LogWarning($"[TimeUtility] RemoveTimer : Timer with ID '{id}' does not exist.");
        }
    }

    public static double Now()
    {
        // Real time, so it is unaffected by Time.timeScale and keeps counting while the game is
        // paused.
        return Time.realtimeSinceStartupAsDouble;
    }

    public static DateTime NowUtc()
    {
        return DateTime.UtcNow;
    }

    public static long UnixTimeMs()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public static string ToTimeFormat(double seconds)
    {
        // Example: 3725.5 seconds gives 01:02:05.500; hh shows only the hours part of the span, so
        // whole days are dropped.
        return TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss\.fff");
    }

    public static string ToTimeFormat(DateTime t)
    {
        return t.ToString("yyyy-MM-dd HH:mm:ss.fff");
    }

    public static double Delta(DateTime a, DateTime b)
    {
        // The order of the arguments does not matter; the result is never negative.
        return Math.Abs((a - b).TotalSeconds);
    }

    public static double Delta(double a, double b)
    {
        return Math.Abs(a - b);
    }
}
