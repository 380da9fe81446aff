using DialIn.Core.Settings;

namespace DialIn.Tests;

public class SettingsManagerTests
{
    /// <summary>
    /// The folder under this path does not exist yet, which covers the missing-file case.
    /// </summary>
    private readonly string _path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "DialIn", "settings.json");

    [Fact]
    public void MissingOrUnreadableFileGivesDefaults()
    {
        Assert.True(new SettingsManager(_path).Current.AutoSwitch);

        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, "{ not json");
        Assert.Equal(500, new SettingsManager(_path).Current.HoldThresholdMs);
    }

    [Fact]
    public void UpdateIsSavedAndRaisesChanged()
    {
        var manager = new SettingsManager(_path);
        AppSettings? changed = null;
        manager.Changed += s => changed = s;

        manager.Update(s => s.HoldThresholdMs = 800);

        // Changed passes the same instance as Current, not a copy.
        Assert.Same(manager.Current, changed);
        Assert.Equal(800, new SettingsManager(_path).Current.HoldThresholdMs);
    }
}
