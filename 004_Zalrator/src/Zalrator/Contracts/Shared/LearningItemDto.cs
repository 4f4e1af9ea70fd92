namespace Zalrator.Contracts.Shared;

/// <summary>
/// The locked learning contract. This is the only object the turmeric
/// engine touches. All content tables produce LearningItemDto through their
/// mapper in Zalrator.Domain/Mappers/. Never pass content table entities to
/// Zalrator.Turmeric directly.
/// </summary>
public record LearningItemDto(
    string LearningItemUid,
    string UserId,
    string TargetLang,
    string LBUid,
    string SourceTable,
    string SourceId,
    int    SourceType,
    bool   HasQuiz,
    bool   IsArchived
);

/// <summary>
/// Carries the new archived state for a single learning item.
/// Returned by archive/restore endpoints so the caller can update
/// their local collection without re-fetching.
/// </summary>
public record LearningItemArchivedDto(
    string ItemUid,
    bool   IsArchived
);
