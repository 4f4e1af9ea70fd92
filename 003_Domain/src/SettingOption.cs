/// <summary>
/// Pairs a display label with a stored value, and ToString returns the label so list controls show
/// that text.
/// </summary>
public class SettingOption
{
    public string Display { get; set; }
    public string Value { get; set; }

    public SettingOption()
    {
    }

    public SettingOption(string display, string value)
    {
        Display = display;
        Value = value;
    }

    public override string ToString() => Display;
}
