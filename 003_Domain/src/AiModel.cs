/// <summary>AI 模型</summary>
public enum AiModel
{
    /// <summary>
    /// Values are explicit and grouped in ranges, 1000s and 2000s.
    /// </summary>
    Gpt5Nano = 1000,
    Gpt4oMini = 1001,
    AzureNeural = 2000,
    GoogleWaveNet = 2100,
}
