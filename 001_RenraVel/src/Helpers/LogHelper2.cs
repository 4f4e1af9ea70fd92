/*
 * Appends millisecond-timestamped lines to the exact file path given to Init, creating its parent
 * directory. Writes are serialized by a lock. Logging before Init, and any failure, is silently
 * ignored.
 */
using System;
using System.IO;

namespace RenraVel.Helpers;

public static class LogHelper2
{
    private static readonly object _lock = new();
    private static string? _path;

    public static void Init(string logPath)
    {
        _path = logPath;
        Directory.CreateDirectory(Path.GetDirectoryName(logPath)!);
    }

    public static void Info(string msg) => Write("INFO", msg);
    /// <summary>
    /// A null message is logged as an empty string.
    /// </summary>
    public static void Error(string msg) => Write("ERROR", msg ?? "");

    private static void Write(string level, string msg)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(_path)) return;
            lock (_lock)
            {
                File.AppendAllText(_path,
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {msg}{Environment.NewLine}");
            }
        }
        catch { /* ignore */ }
    }
}
