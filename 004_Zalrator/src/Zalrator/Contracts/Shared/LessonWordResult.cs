/*
 * Defines the single-word vocabulary contract for a language model. It provides a JSON Schema for
 * a words array, a system prompt with lemma rules, and a user payload holding the lesson's
 * sentences, an exclusion list and a desired count. The result records mirror the reply, and each
 * word is tied to one source sentence by SentenceItemUid. Unlike the phrase payload, excludeTerms
 * is passed through unchanged, with only a null list replaced by an empty array, and there is no
 * minimum-occurrence field. The builders share no state and may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// 回傳給 LLM 使用的 JSON Schema（輸出結構要和這裡一致）
/// </summary>
public record LessonWordsResult(List<LessonWordItem> Words);

/// <summary>
/// Pairs a word list with a target-language string. Its first positional parameter is lowercase, so
/// the generated property is named langTarget rather than following the PascalCase of the other
/// records.
/// </summary>
public record LessonWordsResult2(string langTarget, List<LessonWordItem> Words);

/// <summary>
/// 對單一字，對應到一句 SentenceItem
/// </summary>
public record LessonWordItem(
    string WordId,             // normalized lowercase lemma
    string SentenceItemUid,    // 來源句子
    string Target,             // 原字
    string Lemma,              // 還原形（建議由 LLM 或後處理）
    string Native,             // 對應母語
    string Level,              // A0–C2
    string Pos,                // 詞性 v / n / adj / adv / phrv / colloc
    string Definition,
    string Example,
    string IPA);


/// <summary>
/// 專為「只輸出單字」設計的 Response JSON Schema（對應你的 ChatCompletionResponseFormat）：
/// - root.type = "object"
/// - 唯一輸出欄位：words: array of objects
/// - 每個 word 需包含：sentenceItemUid, target, lemma, native, level, pos, reason
/// </summary>
public static class LessonWordsSchema
{
    /// <summary>
    /// Rebuilt on every read. Every word object must carry exactly these seven string properties,
    /// because additionalProperties = false rejects any other key and each one is listed in
    /// required.
    /// </summary>
    public static object Schema => new
    {
        type = "object",
        additionalProperties = false,
        required = new[] { "words" },
        properties = new
        {
            words = new
            {
                type = "array",
                items = new
                {
                    type = "object",
                    additionalProperties = false,
                    required = new[] { "sentenceItemUid", "target", "lemma", "native", "level", "pos", "reason" },
                    properties = new
                    {
                        sentenceItemUid = new { type = "string" },
                        target = new { type = "string" },
                        lemma = new { type = "string" },
                        native = new { type = "string" },
                        level = new { type = "string" },
                        pos = new { type = "string" },
                        reason = new { type = "string" },
                    }
                }
            }
        }
    };

    /// <summary>
    /// 系統提示（只說明「輸出單字」的目標與約束）
    /// </summary>
    public static string BuildSystemPrompt(string langTarget, string langNative) => $"""
你是語言教育專家。請從整課句子中挑選『生字（單詞）』，避免重複，並輸出結構化 JSON。
- 只選單字（非片語）
- 每個項目包含：sentenceItemUid、target（原字）、lemma、native（{langNative} 翻譯）、level（可推估）、pos、reason
- lemma : If the word is an adjective (e.g. 'exciting') used as an adjective, DO NOT return the verb 'excite' as the lemma.
  If the word is a verb in participle or progressive form, return its verb lemma.
- 不得輸出 excludeTerms 中任一詞
- 嚴格遵守提供的 JSON Schema，僅輸出 JSON
""";

    /// <summary>
    /// 使用者輸入區塊（簡潔描述：要選什麼、避免什麼、各自重複門檻等）
    /// </summary>
    public static object BuildUserPayload(
        string lessonUid,
        IEnumerable<(string itemUid, string content)> sentences,
        IEnumerable<string> excludeTerms,
        int desiredCount) => new
        {
            lessonUid,
            sentences = sentences.Select(s => new { itemUid = s.itemUid, content = s.content }).ToArray(),
            excludeTerms = excludeTerms?.ToArray() ?? Array.Empty<string>(),
            desiredCount
        };
}
