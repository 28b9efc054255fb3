/*
 * Appends each warning, error and exception that Unity logs, from any thread, to a single
 * CSV-named file per run under Logs_Unity in the working directory.
 */
using System;
using UnityEngine;

public class ErrorManager : MonoBehaviour
{
    private string logFilePath;
    private string logFileName;

    private void Awake()
    {
        logFilePath = Environment.CurrentDirectory + "/Logs_Unity";
        logFileName = $"unity_log_{DateTime.Now:yyyy_MM_dd-HH_mm_ss}.csv";

        // The threaded event is used so that logs from worker threads are also captured.
        Application.logMessageReceivedThreaded += HandleLog;
    }

    private void OnDestroy()
    {
        Application.logMessageReceivedThreaded -= HandleLog;
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if(type != LogType.Warning && type != LogType.Error && type != LogType.Exception)
            return;

        // Each entry is a timestamp, type and message line followed by the stack trace.
        FileManager.ExportFile($"{DateTime.Now} [{type}] {logString}\n{stackTrace}\n", logFilePath, logFileName);
    }
}
