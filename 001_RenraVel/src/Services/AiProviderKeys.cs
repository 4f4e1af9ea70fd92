namespace RenraVel.Services;

/// <summary>
/// Values of the AI channel setting (AppSettings.AIChannel); the runner factory sends every value
/// other than "Direct" to the Cloud runner.
/// </summary>
public static class AiProviderKeys
{
    public const string Cloud = "Cloud";
}
