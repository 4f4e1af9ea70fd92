    /*
     * Builds three inputs for a model request that groups a lesson's grammar points: a strict JSON
     * Schema for the reply, a fixed Chinese system prompt, and a payload of the lesson's
     * sentences. The schema and the prompt state the same rules, such as sections keyed
     * basic/syntax/tense, at least two examples, and three to five four-option questions. Changing
     * one of them means changing the other. The topic-key array appears both as the schema's enum
     * and inside the payload, so callers should pass the same array to both builders.
     */
    using System.Collections.Generic;
using System.Linq;

namespace Zalrator.Contracts.Shared
{
    /// <summary>
    /// Stateless helpers; each call builds new objects from its arguments alone.
    /// </summary>
    public static class GrammarSchema
    {
        public static object BuildSchema(string[] allowedTopicKeys)
        {
            // Null input is treated as empty, blank keys are dropped, and duplicates are removed
            // with case-sensitive ordinal string equality, so ["verb", " ", "verb", "noun"]
            // becomes ["verb", "noun"]. The cast to object lets the array share the object[] type
            // of the fallback below.
            var enumTopics = (allowedTopicKeys ?? []).Where(k => !string.IsNullOrWhiteSpace(k)).Distinct().Cast<object>().ToArray();
            // Keeps the topicKey enum from ever being empty, since a JSON Schema enum with no
            // values would match no reply at all.
            if (enumTopics.Length == 0) enumTopics = ["other"];
            // These three values serve twice: as the allowed group level and as the only allowed
            // section id, matching the three sections the system prompt asks for.
            object[] enumLevels = ["basic", "syntax", "tense"];

            // Every object sets additionalProperties to false and lists all of its properties as
            // required, so commonErrors and tests must be present even though GrammarGroup makes
            // them nullable; htmlBody has no property here, so a reply cannot carry it. Counts are
            // fixed: markers at least 1, sections and examples at least 2, tests 3 to 5, options
            // exactly 4, and correctIndex 0 to 3 so it always points at one of those four options.
            // Bullets are capped at 120 characters, and mcq is the only question type.
            return new
            {
                type = "object",
                additionalProperties = false,
                required = new[] { "groups" },
                properties = new
                {
                    groups = new
                    {
                        type = "array",
                        items = new
                        {
                            type = "object",
                            additionalProperties = false,
                            required = new[] {
                                "groupId","title","topicKey","level",
                                "rules","forms","markers","commonErrors",
                                "summary","sections","examples","whyGrouped","noTranslateTerms",
                                "tests"
                            },
                            properties = new
                            {
                                groupId = new { type = "string" },
                                title = new { type = "string" },
                                topicKey = new { type = "string", @enum = enumTopics },
                                level = new { type = "string", @enum = enumLevels },
                                rules = new { type = "array", items = new { type = "string" } },
                                forms = new { type = "array", items = new { type = "string" } },
                                markers = new { type = "array", minItems = 1, items = new { type = "string" } },
                                commonErrors = new
                                {
                                    type = "array",
                                    items = new
                                    {
                                        type = "object",
                                        additionalProperties = false,
                                        required = new[] { "wrong", "fix" },
                                        properties = new
                                        {
                                            wrong = new { type = "string" },
                                            fix = new { type = "string" }
                                        }
                                    }
                                },
                                summary = new { type = "string" },
                                sections = new
                                {
                                    type = "array",
                                    minItems = 2,
                                    items = new
                                    {
                                        type = "object",
                                        additionalProperties = false,
                                        required = new[] { "id", "title", "bullets" },
                                        properties = new
                                        {
                                            id = new { type = "string", @enum = enumLevels },
                                            title = new { type = "string" },
                                            bullets = new
                                            {
                                                type = "array",
                                                items = new { type = "string", maxLength = 120 }
                                            }
                                        }
                                    }
                                },
                                examples = new
                                {
                                    type = "array",
                                    minItems = 2,
                                    items = new
                                    {
                                        type = "object",
                                        additionalProperties = false,
                                        required = new[] { "sentenceItemUid", "snippet", "note" },
                                        properties = new
                                        {
                                            sentenceItemUid = new { type = "string" },
                                            snippet = new { type = "string" },
                                            note = new { type = "string" }
                                        }
                                    }
                                },
                                whyGrouped = new { type = "string" },
                                noTranslateTerms = new { type = "array", items = new { type = "string" } },
                                // 🔥🔥🔥 tests 控制結構
                                tests = new
                                {
                                    type = "array",
                                    minItems = 3,
                                    maxItems = 5,
                                    items = new
                                    {
                                        type = "object",
                                        additionalProperties = false,
                                        required = new[] { "questionId", "type", "stem", "stemHtml", "sentenceItemUid", "options", "correctIndex", "explanation", "difficulty", "tags" },
                                        properties = new
                                        {
                                            questionId = new { type = "string" },
                                            type = new { type = "string", @enum = new object[] { "mcq" } },
                                            stem = new { type = "string" },
                                            stemHtml = new { type = "string" },
                                            sentenceItemUid = new { type = "string" },
                                            options = new
                                            {
                                                type = "array",
                                                minItems = 4,
                                                maxItems = 4,
                                                items = new
                                                {
                                                    type = "object",
                                                    additionalProperties = false,
                                                    required = new[] { "text", "html", "audioPath", "imagePath" },
                                                    properties = new
                                                    {
                                                        text = new { type = "string" },
                                                        html = new { type = "string" },
                                                        audioPath = new { type = "string" },
                                                        imagePath = new { type = "string" }
                                                    }
                                                }
                                            },
                                            correctIndex = new { type = "integer", minimum = 0, maximum = 3 },
                                            explanation = new { type = "string" },
                                            difficulty = new { type = "string" },
                                            tags = new { type = "array", items = new { type = "string" } }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Returns a Chinese system prompt that tells the model to group the lesson's morpho-syntax
        /// points, take topic keys from the allowed list, write sections in the native language,
        /// and build minimal-contrast multiple-choice questions with exactly one correct option.
        /// The $@ verbatim interpolated string keeps the line breaks as written and inserts both
        /// language arguments; any literal brace added to the text must be doubled.
        /// </summary>
        public static string BuildSystemPrompt(string langTarget, string langNative)
        {
            return
$@"你是資深語言教師。請閱讀整課的所有句子，將文法重點『分組歸納』，並輸出嚴格符合 JSON Schema 的結果。
原文語言：{langTarget}；說明輔助語言：{langNative}。
只做『形態/句法』文法分析（morpho-syntax）。
嚴禁輸出語意/主題/修辭/情緒之類的分類（例如“時間順序/景色描寫”等）。
- 根據pointKey列表中, 找出課文中相關的文法要點, 進行分析
- 每個分組需提供：title、topicKey、level、summary、sections,examples。
- pointKey 必須選自 allowedTopicKeys。
- 分組的原則與理由寫在 whyGrouped。
- section 請以{langNative}撰寫內容(id/title/bullet points):
1) basic/基本資訊/重點條列
2) syntax/句子結構分析/重點條列:核心句型結構/依存，轉換如主動↔被動,受詞, 補語, 修飾語等,長句時可進行詳細的句構分析
3) tense/時態,語法/重點條列:對應 forms/markers(功能詞/助詞/介系詞或助動詞)
-examples例句必須回填 sentenceItemUid，至少 2 句，snippet 中以 <mark> 標出焦點（不要標語義詞）。
- 每個 group 必須產生 tests（3~5 題），題型為 4 選 1（type='mcq'），每題 options 固定 4 個，並提供 correctIndex（0..3）。
- 題幹 stem 可同時提供 stemHtml（可用 <mark> 標記文法焦點）；若出自課內例句，請回填 sentenceItemUid。
- 避免「題幹 = 正解選項」。若題幹是完整句子，四個選項需做最小對立（時態/語尾/助詞/語序等只改一處），且只有 1 個滿足目標文法。
   或改用 Cloze 形式：題幹以 ____ 表示空格，只在選項給「語法片段」(如 am/is/are + V-ing、was/were + V-ing…)，保證只有一個正確。
   生成干擾項時：①必須語法上可通，但不符合該文法點；②避免同義句造成多重正解；③禁止與題幹文字完全相同；④彼此不得重複或僅標點差異；⑤最好是最小對立（如 be+V-ing vs V-s / V-ed / will + V / 助詞變化）。
- explanation 簡潔扼要；若需術語，納入 noTranslateTerms，避免被翻譯。
-嚴格符合 JSON Schema，僅輸出 JSON。";
        }

        public static string BuildUserPrompt(string langTarget, string langNative)
        {
return "";
        }

        /// <summary>
        /// Packs the lesson id, the topic keys, the wanted group count (5 by default) and the
        /// sentences into one anonymous object for serialization. The topic keys are passed exactly
        /// as given, without the blank and duplicate filtering that BuildSchema applies.
        /// </summary>
        public static object BuildUserPayload(string lessonUid, IEnumerable<(string UID, string Text)> sentences, string[] allowedTopicKeys, int desiredGroups = 5, string? userPrompt = null)
        {

            // Each (UID, Text) tuple becomes an object with uid and text; the prompt asks the
            // model to copy that uid into sentenceItemUid, and ToArray enumerates the input
            // sequence once here.
            var items = sentences.Select(s => new { uid = s.UID, text = s.Text }).ToArray();
            return new
            {
                lessonUid,

                allowedTopicKeys,
                desiredGroups,
                sentences = items
            };
        }
    }
}
