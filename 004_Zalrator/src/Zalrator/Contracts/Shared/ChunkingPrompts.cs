
/*
 * Builds the instructions and input wrapper for a language model that splits lesson text into
 * chunks for shadowing practice. BuildSystemPrompt assembles a shared block covering goal, input
 * format and chunking tasks. It then appends exactly one tail: a bilingual one with translation
 * tasks and a native-field JSON schema, or a monolingual one that forbids native fields.
 * BuildUserPayload wraps the raw lesson text separately, so the text stays out of the instruction
 * string.
 */
namespace Zalrator.Contracts.Shared
{
    public static class ChunkingPrompts
    {
        public static string BuildSystemPrompt(
            string langTarget,
            string langNative,          // may be null => native not required
            LessonType lessonType
        )
        {
            // The enum member name is inserted verbatim as the lessonType label in both the GOAL
            // line and the JSON schema.
            var typeLabel = lessonType.ToString();     // e.g. "Dialogue"
            // A null, empty or whitespace-only langNative counts as absent, so passing "  " yields
            // the monolingual prompt just as null does.
            var useNative = !string.IsNullOrWhiteSpace(langNative);
            // With no native language, the GOAL line prints the literal text null, which matches
            // the "langNative": null written into the monolingual schema.
            var natLabel = useNative ? langNative : "null";

            // Shared instructions (common part)
            var common = $@"
You are a professional language instructor and strict JSON formatter.

GOAL
- Produce chunk-aligned {(useNative ? "bilingual" : "monolingual")} output suitable for shadowing and teaching.
- LessonType: {typeLabel}
- LangTarget: {langTarget}, LangNative: {natLabel}

INPUT
- For Dialogue: multiple lines in the form ""Speaker: Utterance"". Keep line order. Do NOT merge lines.
- For Passage/Article: a paragraph with one or more sentences.

TASKS
1) Sentence handling:
   - Dialogue: Treat EACH input line as ONE utterance by default. If a line clearly contains multiple sentences, you MAY split them; otherwise keep it as one.
   - Passage/Article: Split into natural sentences.
2) Chunking (per sentence): break the sentence into natural chunks in {langTarget} using ""／"" as the separator.
   - Keep functionally bound units together (verb+object, preposition+object, fixed expressions).
   - Prefer 2–4 chunks for medium sentences; avoid very tiny chunks.
";

            // If native is needed, add native translation instructions
            var nativeTasks = $@"
3) Translate the full sentence into {langNative} (Native).
4) Translate EACH chunk into {langNative} in the SAME order, joined by ""／"" (NativeChunks).
   - NativeChunks MUST be one-to-one aligned with TargetChunks.

OUTPUT
- Output ONLY strict JSON (no code fences, no explanations) with this schema:
{{
  ""lessonType"": ""{typeLabel}"",
  ""langTarget"": ""{langTarget}"",
  ""langNative"": ""{langNative}"",
  ""items"": [
    {{
      ""number"": <1-based order>,
      ""speaker"": <string or omit>,
      ""target"": <sentence text in {langTarget} without outer quotes>,
      ""targetChunks"": <chunked target joined by ""／"">,
      ""native"": <full sentence translation in {langNative}>,
      ""nativeChunks"": <chunked native joined by ""／"">
    }}
  ]
}}

STRICT
- Speaker names must be preserved exactly if present.
- Do NOT add, remove, or invent content.
- Ensure NativeChunks count == TargetChunks count for EVERY item.";

            // If native is NOT needed, clearly override
            var monoTasks = $@"
(Translation is disabled because LangNative is null.)

OUTPUT
- Output ONLY strict JSON (no code fences, no explanations) with this schema:
{{
  ""lessonType"": ""{typeLabel}"",
  ""langTarget"": ""{langTarget}"",
  ""langNative"": null,
  ""items"": [
    {{
      ""number"": <1-based order>,
      ""speaker"": <string or omit>,
      ""target"": <sentence text in {langTarget} without outer quotes>,
      ""targetChunks"": <chunked target joined by ""／"">
      // Do NOT include ""native"" or ""nativeChunks""
    }}
  ]
}}

STRICT
- Speaker names must be preserved exactly if present.
- Do NOT add, remove, or invent content.
- Do NOT include ""native"" or ""nativeChunks"" fields in any item.";

            // Compose final
            var sys = common + (useNative ? nativeTasks : monoTasks);
            // The prompt is common plus one tail: with langNative "ja", nativeTasks is appended;
            // with null, monoTasks is. Both tails are interpolated on every call, and only one is
            // used.
            return sys;
        }

        /// <summary>
        /// The return type is object because the payload is an anonymous type.
        /// </summary>
        public static object BuildUserPayload(string rawText)
        {
            // The anonymous object has one property named rawText, so a JSON serializer writes it
            // as {"rawText": ...}; a null argument is carried through unchanged.
            return new { rawText };
        }
    }
}
