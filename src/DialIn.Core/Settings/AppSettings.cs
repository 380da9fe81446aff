namespace DialIn.Core.Settings;

public class AppSettings
{
    public bool AutoSwitch { get; set; } = true;
    public bool SafeMode { get; set; }
    public bool StickyMode { get; set; }
    public bool HapticFeedback { get; set; } = true;
    public bool StartWithWindows { get; set; }
    public double Sensitivity { get; set; } = 1.0;
    public int DebounceMs { get; set; } = 50;
    public int HoldThresholdMs { get; set; } = 500;
}
