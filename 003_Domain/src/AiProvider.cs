/// <summary>AI 供應商</summary>
public enum AiProvider
{
    /// <summary>
    /// Azure is 0, so an unset provider defaults to Azure.
    /// </summary>
    Azure = 0,
    Google = 1,
    OpenAI = 2,
}
