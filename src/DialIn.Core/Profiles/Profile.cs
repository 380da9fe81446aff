namespace DialIn.Core.Profiles;

public enum InputMethod
{
    Default
}

public class Profile
{
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public List<string> Apps { get; set; } = new();
    public string? TitleMatch { get; set; }
    public int Priority { get; set; }
    public bool Sticky { get; set; }
    public InputMethod InputMethod { get; set; }
    public int ActiveLayer { get; set; }
    public List<Layer> Layers { get; set; } = new();
}
