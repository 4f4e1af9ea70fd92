namespace RenraVel.Services;

/// <summary>
/// Names of the source fields that translations are keyed by (Translation.SourceField).
/// </summary>
public static class TranslateTargetType
{
    public const string Target = "Target";
    public const string TargetChunks = "TargetChunks";
}
