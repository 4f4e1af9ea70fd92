/*
 * Lowercase string codes for usage features. Tts, Llm and Translator match UsageFeature members,
 * while Level, Chunk, Word and Phrase have no enum counterpart.
 */
namespace Zalrator.Domain.Helpers
{
    /// <summary>用量功能代碼</summary>
    public static class UsageFeatures
    {
        public const string Tts = "tts";
        public const string Llm = "llm";
        public const string Translator = "translator";
        public const string Level = "level";
        public const string Chunk = "chunk";
        public const string Word = "word";
        public const string Phrase = "phrase";
    }
}
