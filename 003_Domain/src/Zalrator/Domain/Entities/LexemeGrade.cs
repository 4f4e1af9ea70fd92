using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities;

/// <summary>
/// 用户对某词元的 FSRS 评分（每用户×词元一行）。
/// </summary>
[Table("lexeme_grade")]
public sealed class LexemeGrade
{
    /// <summary>
    /// One row per user and lexeme, though no unique index over those two is declared here.
    /// </summary>
    [Key]
    [MaxLength(36)]
    public string Uid { get; set; } = Guid.NewGuid().ToString();

    //关系字段
    [MaxLength(10)]
    public string? UserId { get; set; }

    [MaxLength(100)]
    public string? LexemeKey { get; set; } // 如 "lexeme:test"

    /// <summary>
    /// New rows start at Unknown until they are graded.
    /// </summary>
    public FsrsGrade Grade { get; set; } = FsrsGrade.None;

    /// <summary>
    /// Reps, Lapses and DueAt are all nullable, so an ungraded row has none of them.
    /// </summary>
    public int? Reps { get; set; }      // FSRS reps
    public int? Lapses { get; set; }     // FSRS lapses
    public DateTime? DueAt { get; set; }   // FSRS due

    /// <summary>
    /// 可选：测一等回写时带入 zone / skl / tag 等检索维度，供 MAX 后处理时用高攀评分。
    /// 比如用户在 schedule 场景下对 lexeme 评 Hard，那么这个 hint 会記錄为 schedule，后面会用于加权。不填也行，完全靠 AI 判断。
    /// </summary>
    public string? SourceHint { get; set; }

    // 审计
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Soft-delete flag for sync.
    /// </summary>
    public bool IsToDelete { get; set; } = false;

    public DateTime? SyncedAt { get; set; }               // 本地操作时间
    public DateTime? UploadedAt { get; set; }             // 上传至海明威端时间
}
