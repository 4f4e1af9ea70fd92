namespace Zalrator.Contracts.Shared;

/// <summary>
/// 一筆可翻譯的原始資料（由來源表即時取出之文字內容）
/// </summary>
public record TranslationRequest(
    string SourceTable,     // e.g. "lesson_items" | "lesson_grammars" | ...
    string SourceUid,       // 來源資料列的 UID
    string SourceField,     // e.g. "ContentHTML" | "QuestionText" | ...
    string SourceLang,      // e.g. "zh-TW" | "en"
    string TransLang,       // e.g. "en"    | "zh-TW"
    string SourceValue,     // 與來源欄位同步的原始文字
    bool IsHtml,            // 是否 HTML
    string? SourceKey = null
);

/// <summary>
/// 翻譯來源範圍（單課 / 單本 / 全站），用於服務層組合引數。
/// </summary>
public record TranslationScope(
    string? LessonUid = null,
    string? LearningBookUid = null,
    bool IncludeGrammar = true,
    bool IncludeQuiz = true,
    bool IncludeLexicon = true,
    bool IncludeMeta = true
);
