/*
 * Builds the inputs for a structured-output model request that extracts vocabulary from a lesson:
 * a system prompt string, a user payload object and a JSON schema object. It also defines the
 * classes that the reply is deserialized into. The schema's property names match the
 * JsonPropertyName attributes on WordItem, so a reply that conforms to Schema maps onto
 * WordsResult. In the user payload, every example entry repeats the whole lesson sentence list
 * next to one item's selected text. A lesson of 10 items therefore sends 100 sentence entries.
 */
using System.Text.Json.Serialization;
using Zalrator.Domain.Entities;
using Zalrator.Contracts.Helpers;

namespace Zalrator.Contracts.Shared;

public static class WordsSchema
{
    /// <summary>
    /// Build strict system prompt that asks LLM to only output JSON.
    /// </summary>
    public static string BuildSystemPrompt(string langTarget, string langNative)
    {
        // Language codes become English names for the prompt text, while BuildUserPayload sends
        // the raw codes.
        var targetName = LanguageMappings.GetEnglishName(langTarget);
        var nativeName = LanguageMappings.GetEnglishName(langNative);

        // The level standard and its example are inserted into the Level instruction line.
        var levelInfo = LanguageLevelInfo.GetInfo(langTarget);

        // In a $$ raw string only double-brace holes are interpolated, so single braces would stay
        // literal and need no escaping.
        return
$$"""
你是語言教育專家。請從整課句子中挑選『生字（單詞）』，避免重複，並輸出結構化 JSON。
- Lemma: **Determine the correct base form according to the word's actual function in the sentence.**
  For example, if the word is 'exciting' used as an adjective, return 'exciting' as the lemma (not 'excite');
  if it is used as a verb (progressive form), return 'excite'.
-Level: {{levelInfo.Standard}} level, e.g. {{levelInfo.Example}}
-PartOfSpeech: e.g.v., n., adj.
-GrammarPoint: Grammar info(e.g.countable noun, transitive verb).
-Definition: Word meaning in {{targetName}}.
-Translation: Translation of the word into {{nativeName}}.
-Example : Example sentence of the word.Not relevant with the reference sentence but only the same part of Speech with the reference sentence.
-ExampleTranslated : Translation of the Example into {{nativeName}}.
-IPA: IPA in {{targetName}}.
- 嚴格遵守提供的 JSON Schema，僅輸出 JSON
""";
    }

    /// <summary>
    /// Build user payload that supplies original target/native sentences as reference.
    /// </summary>
    public static object BuildUserPayload(List<LessonItem> lessonWords, string langTarget, string langNative, List<string> fields)
    => new
    {
        targetLanguage = langTarget,
        nativeLanguage = langNative,
        fields,
        examples = lessonWords.Select(w => new
        {
            sentence_item_uid = w.SentenceItemUid,
            sentenceList = lessonWords.Select(s => new
            {
                sentence_item_uid = s.SentenceItemUid,
                target = s.Sentence?.Target ?? ""
            }).ToArray(),
            user_selected_text = w.TargetChunks ?? string.Empty
        })
    };
    /// <summary>
    /// Extra properties are disallowed at both levels and all nine item fields are required, so a
    /// conforming reply has exactly these string fields for each word.
    /// </summary>
    public static readonly object Schema = new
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
                    required = new[] { "target", "lemma", "level", "pos", "definition", "example", "example_translated", "native", "ipa" },
                    properties = new
                    {
                        target = new { type = "string" },
                        lemma = new { type = "string" },
                        level = new { type = "string" },
                        pos = new { type = "string" },
                        definition = new { type = "string" },
                        example = new { type = "string" },
                        example_translated = new { type = "string" },
                        native = new { type = "string" },
                        ipa = new { type = "string" },
                        // word_id, lexeme_id 由後端生成，不在此 schema
                    }
                }
            }
        }
    };
}

/// <summary>
/// The "words" key matches the schema's required root property. If the key is missing,
/// deserialization leaves an empty list instead of null.
/// </summary>
public class WordsResult
{
    [JsonPropertyName("words")] public List<WordItem> Words { get; set; } = new();
}

public class WordItem
{
    // 這些兩個由後端生成
    [JsonPropertyName("word_id")] public string WordId { get; set; } = "";
    /// <summary>
    /// These two ids are not in the schema, so after deserialization they keep their empty-string
    /// defaults.
    /// </summary>
    [JsonPropertyName("lexeme_id")] public string LexemeId { get; set; } = "";
    /// <summary>
    /// Target defaults to an empty string, while the remaining fields are nullable and stay null
    /// when absent.
    /// </summary>
    [JsonPropertyName("target")] public string Target { get; set; } = "";
    [JsonPropertyName("lemma")] public string? Lemma { get; set; }
    [JsonPropertyName("level")] public string? Level { get; set; }
    [JsonPropertyName("pos")] public string? Pos { get; set; }
    [JsonPropertyName("definition")] public string? Definition { get; set; }
    [JsonPropertyName("example")] public string? Example { get; set; }
    [JsonPropertyName("example_translated")] public string? ExampleTranslated { get; set; }
    [JsonPropertyName("native")] public string? Native { get; set; }
    [JsonPropertyName("ipa")] public string? IPA { get; set; }
}
