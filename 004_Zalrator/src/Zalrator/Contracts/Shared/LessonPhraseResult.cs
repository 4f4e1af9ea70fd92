/*
 * Defines the phrase-extraction contract sent to a language model: a JSON Schema object, a system
 * prompt and a user payload, plus PhrasesResult and LessonPhraseItem records shaped like the
 * expected reply. The prompt only interpolates the native language name, into the rule for the
 * native translation. The payload carries the lesson's sentences keyed by itemUid, the requested
 * count, a minimum cross-sentence count and a lowercased exclusion list that the prompt tells the
 * model to skip. Schema, prompt and payload share no state, so they can be built in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// 回傳給 LLM 使用的 JSON Schema（輸出結構要和這裡一致）
/// </summary>
public record PhrasesResult(List<LessonPhraseItem> Phrases);

/// <summary>
/// 對單一片語，對應到一或多句 itemUid
/// </summary>
public record LessonPhraseItem(
  List<string> SentenceItemUids,
  string Phrase,
  int PhraseType,       // 2=Collocation 3=Idiom 4=Proverb 5=Expression
  string Pattern,
  string Native,
  string Reason,
  string Level);

/// <summary>
/// 專為片語選擇設計的 Response JSON Schema（對應你的 ChatCompletionResponseFormat）：
/// - root.type = "object"
/// - 唯一輸出欄位：phrases: array of objects
/// - 每個 phrase 需包含：sentenceItemUids(array<string>), phrase, phraseType, pattern, native, level, reason
/// </summary>
public static class LessonPhraseSchema
{
    /// <summary>
    /// A new anonymous object is built on every read. additionalProperties = false at both the root
    /// and item level bars extra keys. All seven item fields are required, and phraseType is
    /// limited to integers 2 through 5, matching the codes listed on LessonPhraseItem.
    /// </summary>
    public static object Schema => new
    {
        type = "object",
        additionalProperties = false,
        required = new[] { "phrases" },
        properties = new
        {
            phrases = new
            {
                type = "array",
                items = new
                {
                    type = "object",
                    additionalProperties = false,
                    required = new[] { "sentenceItemUids", "phrase", "phraseType", "pattern", "native", "level", "reason" },
                    properties = new
                    {
                        sentenceItemUids = new { type = "array", items = new { type = "string" } },
                        phrase = new { type = "string" },
                        phraseType = new
                        {
                            type = "integer",
                            minimum = 2,
                            maximum = 5
                        },
                        pattern = new { type = "string" },
                        native = new { type = "string" },
                        level = new { type = "string" },
                        reason = new { type = "string" }
                    }
                }
            }
        }
    };

    /// <summary>
    /// 系統提示（只說明「輸出片語」的目標與硬規則）
    /// </summary>
    public static string BuildSystemPrompt(string langTarget, string langNative) => $"""
你是語言教育專家。請從整課句子中抽取「片語 / 搭配詞」，避免重複，並輸出結構化 JSON。

重要說明：
- 句子僅用於「確認片語在語意與用法上是否正確」
- native 僅能翻譯「phrase 本身」，不得翻譯整句或包含句子中的其他成分
- 即使片語出現在完整句子中，native 仍必須是可獨立作為詞條的翻譯

規則：
- 僅從輸入句子中實際出現過的「多詞表達」挑選
- 請分類 phraseType：
  2 = Collocation
  3 = Idiom
  4 = Proverb
  5 = Expression（無法明確判定則給 5）
- 對每個片語輸出：
  - sentenceItemUids（片語出現的句子）
  - phrase
  - phraseType
  - pattern
  - native（{langNative}，僅翻譯 phrase）
  - level（可估）
  - reason
- 不得包含 excludePhrases 中的任何項目（忽略大小寫與詞形）
- 嚴格依 JSON Schema，僅輸出 JSON

檢查規則：
- 若 native 翻譯結果等同於整句翻譯，請改為只翻譯 phrase。
""";

    /// <summary>
    /// 使用者輸入區塊（簡潔描述：要選片語、避免哪些已存在、最低出現次數等）
    /// </summary>
    public static object BuildUserPayload(
    string lessonUid,
    IEnumerable<(string itemUid, string content)> sentences,
    IEnumerable<string> excludePhrases,
    int desiredCount,
    int minCountAcrossSentences = 1)
    {
        // A null excludePhrases becomes an empty array, and each entry is lowercased with
        // ToLowerInvariant, so ["Take Off"] is sent as ["take off"]. Entries must not be null, and
        // sentences must not be null, because Select throws on a null source. Both sequences are
        // copied into arrays here, so later serialization does not enumerate the caller's
        // sequences again.
        return new
        {
            lessonUid,
            desiredCount,
            minCountAcrossSentences,
            excludePhrases = (excludePhrases ?? Array.Empty<string>()).Select(x => x.ToLowerInvariant()).ToArray(),
            sentences = sentences.Select(s => new { itemUid = s.itemUid, content = s.content }).ToArray()
        };
    }
}
