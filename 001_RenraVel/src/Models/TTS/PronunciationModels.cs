/*
 * Data shapes for pronunciation practice: a stored result holding accuracy, fluency and
 * completeness scores with its audio path, and a request carrying target text, task type and
 * recorded audio path.
 */
namespace RenraVel.Models.TTS;

public class PronunciationRecord
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int ItemId { get; set; }
    public int ItemType { get; set; }
    public string TargetText { get; set; } = string.Empty;
    
    public double AccuracyScore { get; set; }
    public double FluencyScore { get; set; }
    public double CompletenessScore { get; set; }
    
    public string AudioPath { get; set; } = string.Empty;
    /// <summary>
    /// Stamped in UTC when the object is constructed, unless it is overwritten afterwards.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

public class PronunciationRequest
{
    public string TargetText { get; set; }  // 目標文字
    public PronunciationTaskType Type { get; set; }
    public string AudioFilePath { get; set; }  // 音訊檔案路徑
}
