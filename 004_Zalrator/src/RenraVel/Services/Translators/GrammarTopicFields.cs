/*
 * Defines a single constant string key for a grammar topic title.
 */
namespace RenraVel.Services.Translators;

public static class GrammarTopicFields
{
    public const string TopicTitle = "TopicTitle";
}
