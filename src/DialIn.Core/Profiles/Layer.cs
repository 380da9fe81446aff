namespace DialIn.Core.Profiles;

public class Layer
{
    public string Name { get; set; } = "";
    public string? Color { get; set; }
    public ActionConfig? Rotate { get; set; }
    public ActionConfig? Click { get; set; }
    public ActionConfig? LongPress { get; set; }
    public ActionConfig? ClickRotate { get; set; }
}
