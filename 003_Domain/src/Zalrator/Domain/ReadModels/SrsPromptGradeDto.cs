/*
 * Records the last grade and review time of one source item under one prompt mask, plus its update
 * time.
 */
namespace Zalrator.Domain.ReadModels;

public class SrsPromptGradeDto
{
    public string SourceRootId { get; set; } = ""; // AR.Id (用於扣分)
    public FlashcardElement PromptMask { get; set; } // 例如：InTarget (扣分標準)
    public FsrsGrade? LastGrade { get; set; }
    public DateTime? LastReviewedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
