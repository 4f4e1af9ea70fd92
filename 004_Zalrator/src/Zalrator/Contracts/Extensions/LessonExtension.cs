/*
 * Converts lessons, user-lesson links, words, word forms, shares and notes to and from their DTOs.
 * Most pairs copy fields straight across. The lesson and word-form mappings replace nulls with
 * empty strings or zero, so those values do not round-trip as null. UserLessonLinkDto and WordDto
 * are built with named arguments, and the rest use object initializers.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace Zalrator.Contracts.Extensions;

public static class LessonExtension
{
    /// <summary>
    /// A null SourceUrl, VideoId or Duration becomes "", and a null Length becomes 0, so the DTO
    /// never carries null for these four fields. LikeCount is copied here but not in ToClass.
    /// </summary>
    public static LessonDto ToDto(this Lesson lesson) => new LessonDto()
    {
        LessonUid = lesson.LessonUid,
        CourseUid = lesson.CourseUid,
        LessonType = lesson.LessonType,
        LessonNo = lesson.LessonNo,
        LessonTitle = lesson.LessonTitle,
        NativeTitle = lesson.NativeTitle,
        LangTarget = lesson.LangTarget,
        LangNative = lesson.LangNative,
        Level = lesson.Level,
        SourceUrl = lesson.SourceUrl ?? "",
        VideoId = lesson.VideoId ?? "",
        Duration = lesson.Duration ?? "",
        Length = lesson.Length ?? 0,
        Memo = lesson.Memo,
        Hashtags = lesson.Hashtags,
        LikeCount = lesson.LikeCount,
        CategoryID = lesson.CategoryID,
        RoleID = lesson.RoleID,
        OwnerId = lesson.OwnerId,
        Visibility = lesson.Visibility
    };
    /// <summary>
    /// Applies the same null defaults again in case the DTO itself carries nulls. A lesson sent
    /// through ToDto and back therefore holds "" and 0 where the original entity had null.
    /// </summary>
    public static Lesson ToClass(this LessonDto dto) => new Lesson()
    {
        LessonUid = dto.LessonUid,
        CourseUid = dto.CourseUid,
        LessonType = dto.LessonType,
        LessonNo = dto.LessonNo,
        LessonTitle = dto.LessonTitle,
        NativeTitle = dto.NativeTitle,
        LangTarget = dto.LangTarget,
        LangNative = dto.LangNative,
        Level = dto.Level,
        SourceUrl = dto.SourceUrl ?? "",
        VideoId = dto.VideoId ?? "",
        Duration = dto.Duration ?? "",
        Length = dto.Length ?? 0,
        Memo = dto.Memo,
        Hashtags = dto.Hashtags,
        CategoryID = dto.CategoryID,
        RoleID = dto.RoleID,
        OwnerId = dto.OwnerId,
        Visibility = dto.Visibility
    };

    /// <summary>
    /// The entity's IsToDelete maps to the DTO's IsDelete; because the names differ, search for
    /// both when changing the flag.
    /// </summary>
    public static UserLessonLinkDto ToDto(this UserLessonLink link) =>
        new(
            LinkUid: link.LinkUid,
            UserId: link.UserId,
            LessonUid: link.LessonUid,
            IsDelete: link.IsToDelete
        );

    /// <summary>
    /// Unlike the other ToClass methods, this one goes through the UserLessonLink constructor with
    /// named parameters, so any logic in that constructor runs on the mapped values.
    /// </summary>
    public static UserLessonLink ToClass(this UserLessonLinkDto dto) =>
        new(
            linkUid: dto.LinkUid,
            userId: dto.UserId,
            lessonUid: dto.LessonUid,
            isToDelete: dto.IsDelete
        );

    /// <summary>
    /// All eleven word fields pass through in both directions, with no normalisation of Lemma or
    /// IPA.
    /// </summary>
    public static WordDto ToDto(this Word w) => new WordDto(
        WordId: w.WordId,
        LangTarget: w.LangTarget,
        LangNative: w.LangNative,
        LexemeId: w.LexemeId,
        Level: w.Level,
        Lemma: w.Lemma,
        NativeMeaning: w.NativeMeaning,
        PartOfSpeech: w.PartOfSpeech,
        Definition: w.Definition,
        Example: w.Example,
        IPA: w.IPA
    );

    public static Word ToClass(this WordDto dto) => new Word()
    {
        WordId = dto.WordId,
        LangTarget = dto.LangTarget,
        LangNative = dto.LangNative,
        LexemeId = dto.LexemeId,
        Level = dto.Level,
        Lemma = dto.Lemma,
        NativeMeaning = dto.NativeMeaning,
        PartOfSpeech = dto.PartOfSpeech,
        Definition = dto.Definition,
        Example = dto.Example,
        IPA = dto.IPA
    };

    // WordForm
    public static WordFormDto ToDto(this WordForm w) => new WordFormDto()
    {
        FormId = w.FormId,
        LangTarget = w.LangTarget,
        LexemeId = w.LexemeId,
        FormText = w.FormText,
        FormTextNorm = w.FormTextNorm,
        Source = w.Source ?? 0,
        Tense = w.Tense,
        Note = w.Note,
        UpdatedAt = w.UpdatedAt

    };
    /// <summary>
    /// Source goes back unchanged, so a null Source that ToDto turned into 0 comes back as 0. The
    /// DTO's UpdatedAt is not assigned here.
    /// </summary>
    public static WordForm ToClass(this WordFormDto dto) => new WordForm()
    {
        FormId = dto.FormId,
        LangTarget = dto.LangTarget,
        LexemeId = dto.LexemeId,
        FormText = dto.FormText,
        FormTextNorm = dto.FormTextNorm,
        Source = dto.Source,
        Tense = dto.Tense,
        Note = dto.Note,
    };

    // LessonShare
    public static LessonShareDto ToDto(this LessonShare s) =>
        new LessonShareDto()
        {
            ShareUid = s.ShareUid,
            LessonUid = s.LessonUid,
            TargetUserId = s.TargetUserId,
            OwnerUserId = s.OwnerUserId,
            IsToDelete = s.IsToDelete
        };

    /// <summary>
    /// The owner and target user ids are copied without checking that they differ.
    /// </summary>
    public static LessonShare ToClass(this LessonShareDto dto) =>
        new LessonShare()
        {
            ShareUid = dto.ShareUid,
            LessonUid = dto.LessonUid,
            TargetUserId = dto.TargetUserId,
            OwnerUserId = dto.OwnerUserId,
            IsToDelete = dto.IsToDelete
        };

    // UserNote
    public static UserNoteDto ToDto(this UserNote note) =>
        new UserNoteDto()
        {
            NoteUid = note.NoteUid,
            UserId = note.UserId,
            LessonUid = note.LessonUid,
            LangNative = note.LangNative,
            Title = note.Title,
            SourceTable = note.SourceTable,
            SourceUid = note.SourceUid,
            DeltaJson = note.DeltaJson,
            HtmlSanitized = note.HtmlSanitized,
            TextIndex = note.TextIndex
        };

    /// <summary>
    /// HtmlSanitized and DeltaJson are copied verbatim; no sanitising happens in this mapping.
    /// </summary>
    public static UserNote ToClass(this UserNoteDto dto) =>
        new UserNote()
        {
            NoteUid = dto.NoteUid,
            UserId = dto.UserId,
            LessonUid = dto.LessonUid,
            LangNative = dto.LangNative,
            Title = dto.Title,
            SourceTable = dto.SourceTable,
            SourceUid = dto.SourceUid,
            DeltaJson = dto.DeltaJson,
            HtmlSanitized = dto.HtmlSanitized,
            TextIndex = dto.TextIndex
        };
}
