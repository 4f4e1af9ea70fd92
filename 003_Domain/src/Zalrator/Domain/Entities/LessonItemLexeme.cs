/*
 * Defines the lesson_item_lexeme row, one occurrence of a lexeme key inside a lesson item. It
 * carries the lesson and item uids, optional Start and End positions, the surface text, and UTC
 * audit and sync fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities;

/// <summary>
/// 课时句树形结构，所属词元集合，用于即时检索。
/// </summary>
[Table("lesson_item_lexeme")]
public sealed class LessonItemLexeme
{
    // 1. 主键
    [Key]
    [MaxLength(36)]
    public string Uid { get; set; } = Guid.NewGuid().ToString();

    // 2. 上级关联
    [MaxLength(36)]
    public string? LessonUid { get; set; }      // 扁平化同步 

    [MaxLength(36)]
    public string? LessonItemUid { get; set; } // 直接父级（词 -> 句 会自动在这里生成 Link）

    // 3. 内容信息
    [MaxLength(100)]
    public string? LexemeKey { get; set; }  // 如 "lexeme:test"

    // 4. 位置信息
    public int? Start { get; set; }
    /// <summary>
    /// Start and End are independent nullable ints, and this type enforces no relation between
    /// them.
    /// </summary>
    public int? End { get; set; }

    // 5. 原始数据
    public string? Surface { get; set; }      // 原文面

    // 6. 审计字段
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// CreatedAt and UpdatedAt both default to the UTC time at construction.
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Pending-delete flag; it defaults to false.
    /// </summary>
    public bool IsToDelete { get; set; } = false;

    public DateTime? SyncedAt { get; set; }               // 本地操作时间
    public DateTime? UploadedAt { get; set; }             // 上传至海明威端时间
}
