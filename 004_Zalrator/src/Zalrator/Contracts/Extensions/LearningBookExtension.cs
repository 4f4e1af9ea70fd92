/*
 * Maps learning books and learning items between entities and DTOs, copying the same field set in
 * both directions.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace Zalrator.Contracts.Extensions;

public static class LearningBookExtension
{
    public static LearningBookDto ToDto(this LearningBook book)
    {
        // Named arguments bind by parameter name, so reordering these lines cannot assign a value
        // to the wrong field.
        LearningBookDto bookDto = new LearningBookDto(
            LBUid: book.LBUid,
            LangTarget: book.LangTarget,
            Title: book.Title,
            UserId: book.UserId,
            Visibility: book.Visibility,
            IsArchived: book.IsArchived,
            IsDeleted: book.IsDeleted
        );
        return bookDto;
    }
    public static LearningBook ToClass(this LearningBookDto dto)
    {
        // The archive and delete flags are copied as-is; nothing here filters out archived or
        // deleted books.
        LearningBook bookDto = new LearningBook()
        {
            LBUid = dto.LBUid,
            LangTarget = dto.LangTarget,
            Title = dto.Title,
            UserId = dto.UserId,
            Visibility = dto.Visibility,
            IsArchived = dto.IsArchived,
            IsDeleted = dto.IsDeleted
        };
        return bookDto;
    }

    /// <summary>
    /// Uses the same named-argument construction as the book mapping. SourceTable and SourceId pass
    /// through unchanged, with no check on what they refer to.
    /// </summary>
    public static LearningItemDto ToDto(this LearningItem item) => new LearningItemDto(
            LearningItemUid: item.LearningItemUid,
            UserId: item.UserId,
            TargetLang: item.TargetLang,
            LBUid: item.LBUid,
            SourceTable: item.SourceTable,
            SourceId: item.SourceId,
            SourceType: item.SourceType,
            HasQuiz: item.HasQuiz,
            IsArchived: item.IsArchived
            );
    public static LearningItem ToClass(this LearningItemDto dto) => new LearningItem()
    {
        LearningItemUid = dto.LearningItemUid,
        UserId = dto.UserId,
        TargetLang = dto.TargetLang,
        LBUid = dto.LBUid,
        SourceTable = dto.SourceTable,
        SourceId = dto.SourceId,
        SourceType = dto.SourceType,
        HasQuiz = dto.HasQuiz,
        IsArchived = dto.IsArchived
    };
}
