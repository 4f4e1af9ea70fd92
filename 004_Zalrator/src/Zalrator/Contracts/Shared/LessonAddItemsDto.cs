
/*
 * Bundles a lesson, its user link, and its items, translations, words and word forms into one
 * payload. The lists start empty, not null.
 */
namespace Zalrator.Contracts.Shared;

public class LessonAddItemsDto
{
    /// <summary>
    /// Lesson and Link are null until assigned, so the sender must set both.
    /// </summary>
    public LessonDto Lesson { get; set; } = null!;
    public UserLessonLinkDto Link { get; set; } = null!;

    public List<LessonItemDto> Items { get; set; } = [];
    public List<TranslationDto> Translations { get; set; } = [];
    public List<WordDto> Words { get; set; } = [];
    public List<WordFormDto> WordForms { get; set; } = [];
}

public class RenewLessonWordDto
{
    public string LessonItemUid { get; set; } = null!;
    public WordDto word { get; set; } = null!;
}
