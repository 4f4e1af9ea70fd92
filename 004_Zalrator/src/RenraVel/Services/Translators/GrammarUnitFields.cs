/*
 * Defines constant string keys for a grammar unit's title and grammar.
 */
namespace RenraVel.Services.Translators;

public static class GrammarUnitFields
{
    public const string UnitTitle = "UnitTitle";
    public const string Grammar = "Grammar";
}
