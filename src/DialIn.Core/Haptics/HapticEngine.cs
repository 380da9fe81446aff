using DialIn.Core.Devices;

namespace DialIn.Core.Haptics;

/// <summary>
/// Plays named haptic patterns, each a short series of pulses, on the dial.
/// </summary>
public class HapticEngine
{
    private static readonly Dictionary<string, (float Strength, int DurationMs, int PauseMs)[]> Patterns = new()
    {
        ["click"] = [(1f, 10, 0)],
        ["tick"] = [(0.5f, 5, 0)],
        ["buzz"] = [(1f, 40, 30), (1f, 40, 30), (1f, 40, 0)],
    };

    private readonly DialDevice _device;

    public HapticEngine(DialDevice device)
    {
        _device = device;
    }

    public async Task PlayPattern(string patternName, float intensity, int repeat)
    {
        if (!Patterns.TryGetValue(patternName, out var pulses)) return;

        for (int i = 0; i < repeat; i++)
        {
            foreach (var (strength, durationMs, pauseMs) in pulses)
            {
                _device.SendHaptic(intensity * strength, durationMs);
                await Task.Delay(durationMs + pauseMs);
            }
        }
    }
}
