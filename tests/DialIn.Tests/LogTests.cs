using DialIn.App.Services;

namespace DialIn.Tests;

public class LogTests
{
    [Fact]
    public void WritesHeaderAndLinesKeepsNewestFilesAndShutsDown()
    {
        var appData = Directory.CreateTempSubdirectory().FullName;
        // Redirects the application data folder on Unix so the log lands under the temp directory.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        var logDir = Path.Combine(appData, "DialIn", "logs");
        Directory.CreateDirectory(logDir);
        // Six old files plus the new one: keeping five removes the two oldest, 01 and 02.
        for (int i = 1; i <= 6; i++)
            File.WriteAllText(Path.Combine(logDir, $"dialin_2000-01-0{i}_00-00-00.log"), "");

        Log.Initialize();
        Log.Warn("dial lost");
        Log.Shutdown();
        // Nothing written after Shutdown may follow the end marker.
        Log.Info("after shutdown");

        var files = Directory.GetFiles(logDir).Select(Path.GetFileName).Order().ToArray();
        Assert.Equal(5, files.Length);
        Assert.Equal("dialin_2000-01-03_00-00-00.log", files[0]);
        var text = File.ReadAllText(Log.LogPath!);
        Assert.Contains("[INFO] [Initialize] === Dial In Log Started ===", text);
        Assert.Contains("[WARN] [WritesHeaderAndLinesKeepsNewestFilesAndShutsDown] dial lost", text);
        Assert.EndsWith("=== Dial In Log Ended ===" + Environment.NewLine, text);
    }
}
