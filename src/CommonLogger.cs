/*
 * Appends buffered CSV text to one file per target id, inside a folder that is created when the
 * logger is built. Each id's file path is fixed on first use. A header callback writes the file's
 * opening text only when that file does not exist yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class CommonLogger
{
    readonly string logFolderPath;
    /// <summary>
    /// Keyed by target id; once an id has a path, later prefixes passed for that id are ignored.
    /// </summary>
    readonly Dictionary<uint, string> logPaths = new Dictionary<uint, string>();

    public CommonLogger(string folderPath)
    {
        logFolderPath = folderPath;
        if (!Directory.Exists(logFolderPath))
            Directory.CreateDirectory(logFolderPath);
    }

    public void FlushToFile(uint targetId, StringBuilder buffer, Func<uint, string> getHeader = null, string prefix = "SensorLog")
    {
        if (buffer == null || buffer.Length <= 0)
            return;
        EnsureLogFilePath(targetId, prefix);

        if (getHeader != null && !File.Exists(logPaths[targetId]))
            File.WriteAllText(logPaths[targetId], getHeader(targetId));

        File.AppendAllText(logPaths[targetId], buffer.ToString());
        buffer.Clear();
    }

    public string GetLogFilePath(uint targetId, string prefix)
    {
        EnsureLogFilePath(targetId, prefix);
        return logPaths[targetId];
    }

    void EnsureLogFilePath(uint targetId, string prefix = "SensorLog")
    {
        if (logPaths.ContainsKey(targetId))
            return;

        // Id 26 with the default prefix gives SensorLog_0x1A_ plus the local time to the second,
        // then .csv.
        logPaths[targetId] = Path.Combine(
            logFolderPath,
            $"{prefix}_0x{targetId:X}_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
    }
}
