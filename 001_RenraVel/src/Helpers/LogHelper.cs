/*
 * Appends timestamped, level-tagged entries to log.txt in the directory given to Init. A static
 * lock serializes the writes, and any I/O exception is swallowed. Init must run before anything is
 * logged. Until then the path is null, the append throws, and that exception is discarded, so
 * nothing is written.
 */
using RenraVel;
using System.Text;

namespace RenraVel.Helpers;
public static class LogHelper
{
    private static readonly object _lock = new();
    private static string _logFilePath;
    public static void Init(string logPath)
    {
        Directory.CreateDirectory(logPath);
        _logFilePath = Path.Combine(logPath, "log.txt");
    }

    private static void WriteLog(string level, string message)
    {
        var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // Each entry is followed by a dashed separator line.
        var logLine = $"[{time}] [{level}] {message}\n--------------------------------";

        lock (_lock)
        {
            try
            {
                // This uses local time to the second and UTF-8 encoding.
                File.AppendAllText(_logFilePath, logLine + Environment.NewLine, Encoding.UTF8);
            }
            catch (Exception)
            {
                // 写失败就吞掉，免得程序崩
            }
        }
    }

    public static void Info(string message) => WriteLog("INFO", message);
    public static void Warn(string message) => WriteLog("WARN", message);
    public static void Error(string message) => WriteLog("ERROR", message);
    public static void Trace(string message) => WriteLog("TRACE", message);

    // 清空日志
    public static void Clear()
    {
        try
        {
            // Deleting the file clears the log; the next write creates it again. This step does
            // not take the write lock.
            if (File.Exists(_logFilePath))
                File.Delete(_logFilePath);
        }
        catch (Exception)
        {
            // 清空失败就不处理
        }
    }
}
