// Stand-in for the Surface Dial: the device is missing on these machines. It raises the events that
// the dial would (connection, rotation, button down and up) when its methods are called, and records
// the haptic pulses it is sent, so that the app and the tests run without the device.
namespace DialIn.Core.Devices;

public class DialDevice
{
    public event Action<bool>? ConnectionChanged;
    public event Action<double>? Rotated;
    public event Action? ButtonDown;
    public event Action? ButtonUp;

    public List<(float Intensity, int DurationMs)> SentHaptics { get; } = new();

    public void SetConnected(bool connected) => ConnectionChanged?.Invoke(connected);

    public void Rotate(double degrees) => Rotated?.Invoke(degrees);

    public void Press() => ButtonDown?.Invoke();

    public void Release() => ButtonUp?.Invoke();

    public void SendHaptic(float intensity, int durationMs)
    {
        lock (SentHaptics)
            SentHaptics.Add((intensity, durationMs));
    }
}
