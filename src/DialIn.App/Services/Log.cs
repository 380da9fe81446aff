/*
 * Writes timestamped, level-tagged lines to a per-run file under the user's application-data
 * folder, keeping only the newest few runs. Initialize must run first: it prunes old files, opens
 * the writer and records environment details. Until then, and after Shutdown, every Write does
 * nothing because the writer is null. Info, Warn, Error and Fatal all pass through Write, which
 * serialises access with a single lock. Failures are swallowed, so logging never throws to
 * callers.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace DialIn.App.Services;

/// <summary>
/// 진단 및 크래시 추적을 위한 파일 기반 로거.
/// 로그는 %APPDATA%\DialIn\logs\ 에 기록됩니다.
/// </summary>
public static class Log
{
    /// <summary>
    /// Guards the writer across threads; both Write and Shutdown take it.
    /// </summary>
    private static readonly object _lock = new();
    private static StreamWriter? _writer;
    private static string? _logPath;

    public static string? LogPath => _logPath;

    public static void Initialize()
    {
        try
        {
            var baseDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DialIn", "logs");

            Directory.CreateDirectory(baseDir);

            // 마지막 실행을 덮어쓰지 않도록 오래된 로그 삭제
            CleanOldLogs(baseDir, 5);

            // The file name embeds the start time down to the second, so the names sort
            // chronologically; CleanOldLogs relies on that when it sorts them as plain strings.
            _logPath = Path.Combine(baseDir, $"dialin_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log");
            // AutoFlush pushes each line to the file as it is written, so lines written before a
            // crash are not left in a buffer.
            _writer = new StreamWriter(_logPath, append: false) { AutoFlush = true };

            Info($"=== Dial In Log Started ===", nameof(Initialize));
            Info($"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}", nameof(Initialize));
            Info($"OS: {Environment.OSVersion}", nameof(Initialize));
            Info($"Runtime: {Environment.Version}", nameof(Initialize));
            Info($"Exe: {Environment.ProcessPath}", nameof(Initialize));
            Info($"WorkDir: {Environment.CurrentDirectory}", nameof(Initialize));
            Info($"BaseDir: {AppDomain.CurrentDomain.BaseDirectory}", nameof(Initialize));
            Info($"===========================", nameof(Initialize));
        }
        catch (Exception)
        {
            // 로거가 크래시를 유발해서는 안 됩니다
        }
    }

    public static void Info(string message, [CallerMemberName] string? caller = null)
    {
        Write("INFO", message, caller);
    }

    public static void Warn(string message, [CallerMemberName] string? caller = null)
    {
        Write("WARN", message, caller);
    }

    /// <summary>
    /// Writes the message, then the exception's type, message and stack trace, and one level of
    /// inner exception; deeper inner exceptions are not written.
    /// </summary>
    public static void Error(string message, Exception? ex = null, [CallerMemberName] string? caller = null)
    {
        Write("ERROR", message, caller);
        if (ex != null)
        {
            Write("ERROR", $"  Exception: {ex.GetType().Name}: {ex.Message}", caller);
            Write("ERROR", $"  StackTrace: {ex.StackTrace}", caller);
            if (ex.InnerException != null)
            {
                Write("ERROR", $"  Inner: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}", caller);
                Write("ERROR", $"  Inner StackTrace: {ex.InnerException.StackTrace}", caller);
            }
        }
    }

    public static void Fatal(string message, Exception? ex = null, [CallerMemberName] string? caller = null)
    {
        Write("FATAL", message, caller);
        if (ex != null)
        {
            Write("FATAL", $"  Exception: {ex.GetType().Name}: {ex.Message}", caller);
            Write("FATAL", $"  StackTrace: {ex.StackTrace}", caller);
            if (ex.InnerException != null)
            {
                Write("FATAL", $"  Inner: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}", caller);
                Write("FATAL", $"  Inner StackTrace: {ex.InnerException.StackTrace}", caller);
            }
        }
    }

    private static void Write(string level, string message, string? caller)
    {
        var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
        var line = $"[{timestamp}] [{level}] [{caller}] {message}";

        lock (_lock)
        {
            try
            {
                // If Initialize failed or Shutdown already ran, the writer is null and the line is
                // dropped without error.
                _writer?.WriteLine(line);
            }
            catch
            {
                // 로그 쓰기 실패 — 최선의 노력 방식
            }
        }
    }

    private static void CleanOldLogs(string logDir, int keepCount)
    {
        try
        {
            var files = Directory.GetFiles(logDir, "dialin_*.log");
            // Pruning makes room for the file about to be created: with 7 matching files and
            // keepCount 5, 7 - 5 + 1 = 3 of the oldest are deleted, leaving 4 plus the new one.
            if (files.Length >= keepCount)
            {
                Array.Sort(files);
                // 정확히 (keepCount)개가 남도록 오래된 파일 삭제
                for (int i = 0; i < files.Length - keepCount + 1; i++)
                {
                    try { File.Delete(files[i]); } catch { }
                }
            }
        }
        catch { }
    }

    public static void Shutdown()
    {
        lock (_lock)
        {
            try
            {
                // The lock is re-entrant, so the lock taken inside Write succeeds on this thread;
                // the end marker is written before the writer is disposed and cleared.
                Info("=== Dial In Log Ended ===", nameof(Shutdown));
                _writer?.Flush();
                _writer?.Dispose();
                _writer = null;
            }
            catch
            {
            }
        }
    }
}
