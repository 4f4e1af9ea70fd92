/*
 * Lists, as a fixed array, the table and column pairs that hold translatable text, each with its
 * IsHtml and AllowNoTranslate flags.
 */
namespace RenraVel.Services.Translators;

public static class TranslatableRegistry
{
    /// <summary>
    /// Word appears three times, once per column. Only the GrammarGroup and QuizOption entries set
    /// IsHtml, and only Role and Category clear AllowNoTranslate.
    /// </summary>
    public static readonly TranslatableField[] All = new[]
    {
        new TranslatableField("LessonItem",  "Target",       false, true),
        new TranslatableField("Word",        "Lemma",        false, true),
        new TranslatableField("Word",        "Definition",   false, true),
        new TranslatableField("Word",        "Example",      false, true),
        new TranslatableField("WordPhrase",  "PhraseText",   false, true),
        new TranslatableField("WordSentence","Sentence",     false, true),
        new TranslatableField("GrammarGroup","HtmlBody",     true,  true),
        new TranslatableField("QuizOption",  "ContentHtml",  true,  true),
        new TranslatableField("Role", "RoleName", false,false),
        new TranslatableField("Category", "CategoryName", false, false),
    };
}
