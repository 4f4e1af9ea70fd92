    /*
     * Prepares a level-judging model request for a target language: a JSON Schema that limits the
     * reply to one level token, a short English system prompt, and a user payload with a text
     * sample. All three look up the same LanguageLevelInfo, whose Standard decides which tokens
     * the schema allows.
     */
    using Zalrator.Contracts.Helpers;

namespace Zalrator.Contracts.Shared
{
    public static class LanguageLevelSchema
    {
        public static object Build(string langTarget)
        {
            var info = LanguageLevelInfo.GetInfo(langTarget);
            // Any standard other than JLPT, HSK or TOPIK falls back to the six tokens A1 to C2.
            string[] allowedLevels = info.Standard switch
            {
                "JLPT" => ["N5", "N4", "N3", "N2", "N1"],
                "HSK" => ["HSK1", "HSK2", "HSK3", "HSK4", "HSK5", "HSK6"],
                "TOPIK" => ["TOPIK1", "TOPIK2", "TOPIK3", "TOPIK4", "TOPIK5", "TOPIK6"],
                _ => ["A1", "A2", "B1", "B2", "C1", "C2"],
            };
            // Only level is required and no other property is allowed, so the reply carries no
            // confidence value.
            return new
            {
                type = "object",
                properties = new
                {
                    level = new
                    {
                        type = "string",
                        @enum = allowedLevels,
                        description = $"Allowed {info.Standard} levels"
                    }
                },
                required = new[] { "level" },
                additionalProperties = false
            };
        }
    }

    public static class LanguageLevelPrompts
    {
        public static string BuildSystemPrompt(string langTarget)
        {
            var info = LanguageLevelInfo.GetInfo(langTarget);
            var nameEn = LanguageMappings.GetEnglishName(langTarget);
            // In a raw string literal, the indentation of the closing quotes is stripped from
            // every line, so each content line must be indented at least that far.
            return $"""
        You are a language proficiency level evaluator.
        - Standard: {info.Standard}
        - Range: {info.Range}
        - Target language: {nameEn}

        Return ONLY the level token that EXACTLY matches the provided JSON schema.
        Do not add explanations or extra text.
        """;
        }

        public static object BuildUserPayload(string text, string langTarget)
        {
            var info = LanguageLevelInfo.GetInfo(langTarget);
            var example = string.IsNullOrWhiteSpace(info.Example) ? "A1" : info.Example!;
            // Null or blank text becomes empty, and longer text is cut to its first 500
            // characters; for an 800-character text, characters 0 to 499 are sent.
            var snippet = string.IsNullOrWhiteSpace(text) ? "" : (text.Length > 500 ? text[..500] : text);

            return new
            {
                instruction = $"Judge the level for the {langTarget} text. Reply with one token only (e.g., {example}).",
                content = snippet
            };
        }
    }
}
