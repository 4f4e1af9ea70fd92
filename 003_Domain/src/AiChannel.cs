/// <summary>AI 呼叫通道</summary>
public enum AiChannel
{
    /// <summary>
    /// Cloud is 0, so an unset channel defaults to Cloud.
    /// </summary>
    Cloud = 0,
    Direct = 1,
}
