/*
 * Defines constant string keys Title, Summary and HtmlBody for grammar groups.
 */
namespace RenraVel.Services.Translators;

public static class GrammarGroupFields
{
    public const string Title = "Title";
    public const string Summary = "Summary";
    public const string HtmlBody = "HtmlBody";
}
