using DialIn.Core.Profiles;

namespace DialIn.Tests;

public class ProfileManagerTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test starts with its own empty folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void EmptyFolderGetsDefaultProfileFile()
    {
        var manager = new ProfileManager(_folder);

        Assert.True(File.Exists(Path.Combine(_folder, "Default.json")));
        Assert.Equal("Default", manager.ActiveProfile.Name);
        Assert.True(manager.ActiveProfile.Layers.Count >= 2);
        Assert.Equal(0, manager.ActiveLayerIndex);
    }

    [Fact]
    public void MalformedProfileFileIsSkipped()
    {
        File.WriteAllText(Path.Combine(_folder, "Default.json"), """{"name":"Default",""");
        // A broken file still gives a Default active profile, yet the file is never rewritten.
        Assert.Equal("Default", new ProfileManager(_folder).ActiveProfile.Name);

        // Profiles are keyed by the name inside the JSON, not the file name.
        File.WriteAllText(Path.Combine(_folder, "work.json"), """{"name":"Work","layers":[{"name":"Edit"}]}""");
        var manager = new ProfileManager(_folder);
        Assert.Equal("Work", manager.ActiveProfile.Name);
        Assert.Equal(["Work"], manager.Profiles.Keys);
        Assert.Equal("""{"name":"Default",""", File.ReadAllText(Path.Combine(_folder, "Default.json")));
    }

    [Fact]
    public void SwitchingIgnoresUnknownProfileAndLayerOutOfRange()
    {
        File.WriteAllText(Path.Combine(_folder, "work.json"), """{"name":"Work","layers":[{"name":"Edit"},{"name":"Zoom"}]}""");
        var manager = new ProfileManager(_folder);
        var changes = 0;
        manager.ActiveChanged += () => changes++;

        Assert.Equal("Work", manager.ActiveProfile.Name);
        manager.SwitchProfile("Missing");
        // Index 2 is one past the last layer; neither this nor -1 raises ActiveChanged.
        manager.SwitchLayer(2);
        manager.SwitchLayer(-1);
        Assert.Equal(0, changes);

        manager.SwitchLayer(1);
        Assert.Equal(1, manager.ActiveLayerIndex);
        Assert.Equal(1, changes);
    }

    [Fact]
    public void ActionChangeSurvivesRestartAndBadTargetsChangeNothing()
    {
        var manager = new ProfileManager(_folder);
        var before = File.ReadAllText(Path.Combine(_folder, "Default.json"));
        // An unknown profile, an out-of-range layer and an unknown action key leave the file
        // byte-identical.
        manager.UpdateActionConfig("Missing", 0, "click", new ActionConfig { Type = "x" });
        manager.UpdateActionConfig("Default", 5, "click", new ActionConfig { Type = "x" });
        manager.UpdateActionConfig("Default", 0, "doubleTap", new ActionConfig { Type = "x" });
        Assert.Equal(before, File.ReadAllText(Path.Combine(_folder, "Default.json")));

        manager.UpdateActionConfig("Default", 1, "longPress", new ActionConfig { Type = "playPause" });

        // A fresh manager reads from disk, proving the update was saved.
        var reloaded = new ProfileManager(_folder);
        Assert.Equal("playPause", reloaded.Profiles["Default"].Layers[1].LongPress?.Type);
    }
}
