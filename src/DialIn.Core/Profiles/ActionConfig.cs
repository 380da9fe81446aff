namespace DialIn.Core.Profiles;

public class ActionConfig
{
    public string Type { get; set; } = "";
}
