/*
 * Exposes profile, layer, action and settings operations to connected SignalR UI clients, and
 * pushes dial and connection events to them. The services are kept in static fields set through
 * SetServices, so every hub instance shares them. Until that call, most methods return empty or
 * default results and change nothing. Profile and layer changes go through ProfileManager and are
 * then broadcast to all clients. The static Broadcast helpers let code outside a hub send through
 * an IHubContext.
 */
using Microsoft.AspNetCore.SignalR;
using DialIn.Core.Haptics;
using DialIn.Core.Profiles;
using DialIn.Core.Settings;
using System.Text.Json;

namespace DialIn.App.Services;

public class DialInHub : Hub
{
    private static ProfileManager? _profileManager;
    private static HapticEngine? _hapticEngine;
    private static SettingsManager? _settingsManager;

    /// <summary>
    /// Call this before clients use the hub. If settingsManager is left null, GetSettings serves
    /// defaults and UpdateSettings does nothing.
    /// </summary>
    public static void SetServices(ProfileManager profileManager, HapticEngine hapticEngine, SettingsManager? settingsManager = null)
    {
        _profileManager = profileManager;
        _hapticEngine = hapticEngine;
        _settingsManager = settingsManager;
    }

    public Task<object[]> GetProfiles()
    {
        if (_profileManager == null)
            return Task.FromResult(Array.Empty<object>());

        // Each profile becomes an anonymous object with camelCase names for the client.
        // InputMethod is sent as a lowercase string. For each layer, only the Type of each action
        // is sent, or null where that action is absent.
        var profiles = _profileManager.Profiles.Values.Select(p => new
        {
            name = p.Name,
            category = p.Category,
            apps = p.Apps,
            titleMatch = p.TitleMatch,
            priority = p.Priority,
            sticky = p.Sticky,
            inputMethod = p.InputMethod.ToString().ToLowerInvariant(),
            activeLayer = p.ActiveLayer,
            layers = p.Layers.Select(l => new
            {
                name = l.Name,
                color = l.Color,
                rotate = l.Rotate != null ? new { type = l.Rotate.Type } : null,
                click = l.Click != null ? new { type = l.Click.Type } : null,
                longPress = l.LongPress != null ? new { type = l.LongPress.Type } : null,
                clickRotate = l.ClickRotate != null ? new { type = l.ClickRotate.Type } : null,
            })
        });

        return Task.FromResult(profiles.ToArray<object>());
    }

    public Task<object> GetActiveProfile()
    {
        var profile = _profileManager?.ActiveProfile;
        // With no manager set or no active profile, the reply falls back to the name "Default" and
        // layer 0.
        var layerIndex = _profileManager?.ActiveLayerIndex ?? 0;
        return Task.FromResult<object>(new
        {
            profile = profile?.Name ?? "Default",
            layerIndex
        });
    }

    public async Task SetActiveProfile(string profileName)
    {
        _profileManager?.SwitchProfile(profileName);
        // The requested name is broadcast to all clients as given, even when no manager is set.
        await Clients.All.SendAsync("OnProfileChanged", new { profile = profileName });
    }

    public async Task SetActiveLayer(int layerIndex)
    {
        _profileManager?.SwitchLayer(layerIndex);
        await Clients.All.SendAsync("OnLayerChanged", new { layerIndex });
    }

    public Task UpdateActionConfig(string profileName, int layerIndex, string inputType, JsonElement config)
    {
        if (_profileManager == null) return Task.CompletedTask;

        try
        {
            // The raw JSON is deserialized again with camelCase naming, so UI keys such as "type"
            // bind to ActionConfig's properties. A failure here or in UpdateActionConfig is
            // swallowed by the catch below, and the call still completes normally.
            var actionConfig = JsonSerializer.Deserialize<ActionConfig>(config.GetRawText(),
                new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
            if (actionConfig != null)
            {
                _profileManager.UpdateActionConfig(profileName, layerIndex, inputType, actionConfig);
            }
        }
        catch
        {
            // Invalid config from UI — ignore
        }

        return Task.CompletedTask;
    }

    public Task<object> GetSettings()
    {
        // A new AppSettings is returned, so clients see its default values.
        if (_settingsManager == null)
            return Task.FromResult<object>(new AppSettings());
        return Task.FromResult<object>(_settingsManager.Current);
    }

    public Task UpdateSettings(JsonElement settings)
    {
        if (_settingsManager == null) return Task.CompletedTask;

        // Only keys present in the JSON are applied, and absent keys keep their current values.
        // For example, {"sensitivity": 1.5} changes Sensitivity alone.
        _settingsManager.Update(s =>
        {
            if (settings.TryGetProperty("autoSwitch", out var v)) s.AutoSwitch = v.GetBoolean();
            if (settings.TryGetProperty("safeMode", out v)) s.SafeMode = v.GetBoolean();
            if (settings.TryGetProperty("stickyMode", out v)) s.StickyMode = v.GetBoolean();
            if (settings.TryGetProperty("hapticFeedback", out v)) s.HapticFeedback = v.GetBoolean();
            if (settings.TryGetProperty("startWithWindows", out v)) s.StartWithWindows = v.GetBoolean();
            if (settings.TryGetProperty("sensitivity", out v)) s.Sensitivity = v.GetDouble();
            if (settings.TryGetProperty("debounceMs", out v)) s.DebounceMs = v.GetInt32();
            if (settings.TryGetProperty("holdThresholdMs", out v)) s.HoldThresholdMs = v.GetInt32();
        });

        return Task.CompletedTask;
    }

    public async Task TestHaptic(string patternName)
    {
        // Plays the named pattern with the fixed arguments 1f and 1. Without an engine this does
        // nothing.
        if (_hapticEngine != null)
            await _hapticEngine.PlayPattern(patternName, 1f, 1);
    }

    /// <summary>
    /// This is static so code outside a hub, which has no Clients property, can push events through
    /// an injected IHubContext.
    /// </summary>
    public static async Task BroadcastDialEvent(IHubContext<DialInHub> hubContext, object dialEvent)
    {
        await hubContext.Clients.All.SendAsync("OnDialEvent", dialEvent);
    }

    public static async Task BroadcastConnectionState(IHubContext<DialInHub> hubContext, bool isConnected)
    {
        await hubContext.Clients.All.SendAsync("OnConnectionStateChanged", new { isConnected });
    }

    public override async Task OnConnectedAsync()
    {
        await base.OnConnectedAsync();
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        await base.OnDisconnectedAsync(exception);
    }
}
