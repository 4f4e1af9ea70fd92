using System.Collections.Generic;

/// <summary>
/// Zalrator.Contracts.Shared
/// 단어 시노시스데이터 - API 요청/응답 전용 계약(모델). 
/// 서버 내부 자료구조(WordSynthesis/WordSentence/Sentence 등)는 참조하지 않는다.
/// </summary>

namespace Zalrator.Contracts.Shared;

public sealed class SaveSenseDto
{
    public string Surface     { get; set; } = "";
    public string Meaning     { get; set; } = "";
    public string Pos         { get; set; } = "";

    public string? SentenceItemUid { get; set; }

    public string? Lemma { get; set; }

    public string LexemeKey { get; set; } = "";  // lukewarm^noun 같은
    /// <summary>
    /// SenseKey must be unique per lexemeKey, language and meaning, so reusing one targets the same
    /// sense.
    /// </summary>
    public string SenseKey  { get; set; } = "";  // (lexemeKey, lang, meaning) 유니크

    public string? Def { get; set; }

    public string? LessonUid { get; set; }
    public int? SenseIndex { get; set; }
    /// <summary>
    /// Grade stays null until set, which differs from a grade of 0.
    /// </summary>
    public int? Grade { get; set; }          // 0..100, 기본 null

    /// <summary>
    /// Examples starts empty so callers can add without null checks.
    /// </summary>
    public List<SaveExampleDto> Examples { get; set; } = new();
}

public sealed class SaveExampleDto
{
    public string Source      { get; set; } = "";
    public string? Translation { get; set; }
}
