/*
 * Declares an immutable positional record of eleven strings that describes one word entry across a
 * target language and a native language.
 */
using Zalrator.Domain;

namespace Zalrator.Contracts.Shared
{
    public record WordDto
    (
        string WordId,
        string LangTarget,
        string LangNative,
        string LexemeId,
        string Level,
        string Lemma,
        string NativeMeaning,
        string PartOfSpeech,
        string Definition,
        string Example,
        string IPA
    );
    
}
