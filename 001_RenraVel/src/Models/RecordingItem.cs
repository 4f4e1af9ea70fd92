namespace RenraVel.Models;

/// <summary>
/// One sentence to record and have assessed on the recording page.
/// </summary>
public class RecordingItem
{
    /// <summary>The sentence in the target language; an empty one is skipped.</summary>
    public string Target { get; set; } = "";
}
