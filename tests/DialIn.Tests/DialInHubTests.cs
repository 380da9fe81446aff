using System.Text.Json;
using DialIn.App.Services;
using DialIn.Core.Devices;
using DialIn.Core.Haptics;
using DialIn.Core.Profiles;
using DialIn.Core.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace DialIn.Tests;

public class DialInHubTests : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly DialDevice _dial = new();
    private ProfileManager _profiles = null!;
    private SettingsManager _settings = null!;
    private WebApplication _server = null!;
    private HubConnection _client = null!;

    public async Task InitializeAsync()
    {
        new ProfileManager(_folder);
        File.WriteAllText(Path.Combine(_folder, "Work.json"), """{"name":"Work","layers":[{"name":"Edit"}]}""");
        _profiles = new ProfileManager(_folder);
        _settings = new SettingsManager(Path.Combine(_folder, "settings.json"));
        DialInHub.SetServices(_profiles, new HapticEngine(_dial), _settings);

        _server = await HubServer.StartAsync("http://127.0.0.1:0");
        _client = new HubConnectionBuilder().WithUrl(_server.Urls.First() + "/hub").Build();
        await _client.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _client.DisposeAsync();
        await _server.DisposeAsync();
    }

    private Task<JsonElement> Receive(string method)
    {
        var received = new TaskCompletionSource<JsonElement>();
        _client.On<JsonElement>(method, e => received.TrySetResult(e));
        return received.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task GetProfilesListsProfilesWithLayers()
    {
        var profiles = await _client.InvokeAsync<JsonElement>("GetProfiles");

        var main = profiles.EnumerateArray().Single(p => p.GetProperty("name").GetString() == "Default");
        Assert.Equal("default", main.GetProperty("inputMethod").GetString());
        Assert.Equal("volume", main.GetProperty("layers")[0].GetProperty("rotate").GetProperty("type").GetString());
        Assert.Equal(JsonValueKind.Null, main.GetProperty("layers")[1].GetProperty("click").ValueKind);
        Assert.Equal(2, profiles.GetArrayLength());
    }

    [Fact]
    public async Task GetActiveProfileNamesProfileAndLayer()
    {
        var active = await _client.InvokeAsync<JsonElement>("GetActiveProfile");

        Assert.Equal("Default", active.GetProperty("profile").GetString());
        Assert.Equal(0, active.GetProperty("layerIndex").GetInt32());
    }

    [Fact]
    public async Task SetActiveProfileSwitchesAndNotifies()
    {
        var changed = Receive("OnProfileChanged");

        await _client.InvokeAsync("SetActiveProfile", "Work");

        Assert.Equal("Work", (await changed).GetProperty("profile").GetString());
        Assert.Equal("Work", _profiles.ActiveProfile.Name);
    }

    [Fact]
    public async Task SetActiveLayerSwitchesAndNotifies()
    {
        var changed = Receive("OnLayerChanged");

        await _client.InvokeAsync("SetActiveLayer", 1);

        Assert.Equal(1, (await changed).GetProperty("layerIndex").GetInt32());
        Assert.Equal(1, _profiles.ActiveLayerIndex);
    }

    [Fact]
    public async Task UpdateActionConfigSavesAndIgnoresMalformedConfig()
    {
        await _client.InvokeAsync("UpdateActionConfig", "Default", 1, "click", new { type = "playPause" });
        await _client.InvokeAsync("UpdateActionConfig", "Default", 1, "click", new { type = 5 });

        Assert.Equal("playPause", new ProfileManager(_folder).Profiles["Default"].Layers[1].Click?.Type);
    }

    [Fact]
    public async Task SettingsAreReadAndChanged()
    {
        await _client.InvokeAsync("UpdateSettings", new { safeMode = true, holdThresholdMs = 800 });

        var settings = await _client.InvokeAsync<JsonElement>("GetSettings");
        Assert.True(settings.GetProperty("safeMode").GetBoolean());
        Assert.Equal(800, settings.GetProperty("holdThresholdMs").GetInt32());
        Assert.True(new SettingsManager(Path.Combine(_folder, "settings.json")).Current.SafeMode);
    }

    [Fact]
    public async Task TestHapticPlaysPatternOnDial()
    {
        await _client.InvokeAsync("TestHaptic", "click");

        Assert.Equal([(1f, 10)], _dial.SentHaptics);
    }

    [Fact]
    public async Task DialEventAndConnectionStateReachClients()
    {
        var hub = _server.Services.GetRequiredService<IHubContext<DialInHub>>();
        var dialEvent = Receive("OnDialEvent");
        var connection = Receive("OnConnectionStateChanged");

        await DialInHub.BroadcastDialEvent(hub, new { type = "rotate", degrees = 6.0 });
        await DialInHub.BroadcastConnectionState(hub, true);

        Assert.Equal(6.0, (await dialEvent).GetProperty("degrees").GetDouble());
        Assert.True((await connection).GetProperty("isConnected").GetBoolean());
    }
}
