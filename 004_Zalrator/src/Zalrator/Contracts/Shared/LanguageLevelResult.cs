/*
 * Holds a proficiency level token paired with a confidence value.
 */
namespace Zalrator.Contracts.Shared
{
    public record LanguageLevelResult(string Level, double Confidence);
}
