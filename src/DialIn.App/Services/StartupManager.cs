/*
 * Turns launch at Windows sign-in on or off for the current user. It writes or deletes a value
 * named DialIn under the per-user Run registry key, and the stored command starts the executable
 * with --minimized. Registry errors are swallowed: IsStartupEnabled reports false and
 * SetStartupEnabled does nothing.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace DialIn.App.Services;

public static class StartupManager
{
    private const string AppName = "DialIn";
    private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

    public static bool IsStartupEnabled()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
            return key?.GetValue(AppName) != null;
        }
        catch
        {
            return false;
        }
    }

    public static void SetStartupEnabled(bool enabled)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true);
            if (key == null) return;

            if (enabled)
            {
                // Environment.ProcessPath is tried first and the main module's file name second;
                // if neither is known, no value is written.
                var exePath = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;
                if (exePath != null)
                {
                    key.SetValue(AppName, $"\"{exePath}\" --minimized");
                }
            }
            else
            {
                key.DeleteValue(AppName, throwOnMissingValue: false);
            }
        }
        catch
        {
            // Registry access may fail in restricted environments
        }
    }
}
