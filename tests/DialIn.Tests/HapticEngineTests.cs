using DialIn.Core.Devices;
using DialIn.Core.Haptics;

namespace DialIn.Tests;

public class HapticEngineTests
{
    [Fact]
    public async Task NamedPatternSendsItsPulsesRepeatedAndUnknownSendsNothing()
    {
        var dial = new DialDevice();
        var engine = new HapticEngine(dial);

        await engine.PlayPattern("nope", 1f, 3);
        Assert.Empty(dial.SentHaptics);

        await engine.PlayPattern("buzz", 0.5f, 2);
        // Two repeats yield six pulses, so "buzz" holds three pulses, each carrying the requested
        // intensity.
        Assert.Equal(6, dial.SentHaptics.Count);
        Assert.All(dial.SentHaptics, p => Assert.Equal((0.5f, 40), p));
    }
}
