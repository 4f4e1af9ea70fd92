/*
 * Writes log entries to one text file and announces each successful write over the default
 * WeakReferenceMessenger. The provider caches one FileLogger per category, all sharing the path
 * and minimum level given at construction. Each logger formats an entry, appends it under a
 * semaphore shared by every FileLogger in the process, and then sends a LogAppendedMessage so
 * listeners can reload the file. AddFile registers the provider on an ILoggingBuilder.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.IO;

namespace Zalrator.Application.Diagnostics;

/// <summary>訊息：log 檔被更新（append 一列）</summary>
public sealed class LogAppendedMessage
{
}

/// <summary>ILoggerProvider：每個 category 會建立一個 FileLogger。</summary>
public sealed class FileLoggerProvider : ILoggerProvider, IDisposable
{
    private readonly string _path;
    private readonly LogLevel _minLevel;
    /// <summary>
    /// Keyed by category name, so repeated CreateLogger calls for one category return the same
    /// instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, FileLogger> _loggers = new();

    public FileLoggerProvider(
        string path,
        LogLevel minLevel = LogLevel.Information )
    {
        _path = path;
        _minLevel = minLevel;
        // Creates the log folder up front so the first append does not fail on a missing
        // directory; a bare file name has no directory part and skips this.
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
    }

    public ILogger CreateLogger( string categoryName )
        => _loggers.GetOrAdd(categoryName,
            name => new FileLogger(_path, name, _minLevel));

    public void Dispose()
    {
        _loggers.Clear();
    }
}

/// <summary>ILogger 實作：append 成一列，並發送 WeakReferenceMessenger 通知。</summary>

public sealed class FileLogger : ILogger
{
    /// <summary>
    /// Static, so it serializes appends from every logger and every provider in the process, not
    /// just within one category.
    /// </summary>
    private static readonly SemaphoreSlim _gate = new(1,1);

    private readonly string _path;
    private readonly string _category;
    private readonly LogLevel _minLevel;

    public FileLogger(string path, string category, LogLevel minLevel)
    {
        _path = path;
        _category = category;
        _minLevel = minLevel;
    }

    public IDisposable? BeginScope<TState>(TState state) => null;
    public bool IsEnabled(LogLevel logLevel) => logLevel >= _minLevel;

    public async void Log<TState>(
        LogLevel logLevel,
        EventId eventId,
        TState state,
        Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel)) return;

        // Error entries carry both UTC and local time; plain messages carry only UTC.
        var utcStamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff 'UTC'");
        var localStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

        var message = formatter(state, exception);

        // Each entry starts with a newline plus an extra CRLF, which leaves a blank line between
        // entries.
        var line = Environment.NewLine;

        // 錯誤
        if (exception is not null)
        {
            line += $"\r\n[============]" +
                    $"[{utcStamp}] " +
                    $"[{localStamp}]" +
                    $"{logLevel,-11} {_category} ({eventId.Id})\r\n" +
                    $"[EXCEPTION]\r\n{message}\r\n{exception}";
            if (exception.InnerException != null)
            {
                line += $"\r\n[INNER EXCEPTION]\r\n{exception.InnerException}";
            }
        }
        else // 一般訊息
        {
            line += $"\r\n[------------]" +
                    $"[{utcStamp}] " +
                    $"{logLevel,-11} {_category} ({eventId.Id})\r\n" +
                    $"[MESSAGE]\r\n{message}";
        }

        try
        {
            await _gate.WaitAsync();
            await File.AppendAllTextAsync(_path, line);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An unwritable or locked file drops the entry without a trace, and no
            // LogAppendedMessage is sent for it.
            return;
        }
        finally
        {
            _gate.Release();
        }


        // 通知 UI
        try
        {
            WeakReferenceMessenger.Default.Send(new LogAppendedMessage());
        }
        catch
        { /* ignore render errors if UI not wired */ }
    }
}

public static class FileLoggerBuilderExtensions
{
    public static ILoggingBuilder AddFile( this ILoggingBuilder builder, string path, LogLevel minLevel = LogLevel.Information )
    {
        builder.AddProvider(new FileLoggerProvider(path, minLevel));
        return builder;
    }
}
