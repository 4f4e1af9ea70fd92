/*
 * Lexeme data shape; CreatedBy and UpdatedBy are init-only, so they can be set only during object
 * initialization.
 */
using System;

namespace Zalrator.Contracts.Shared;

public sealed class WordLexemeDto
{
    public string LexemeId   { get; set; } = "";
    public string LangTarget { get; set; } = "";
    public string Lemma      { get; set; } = "";

    public string CreatedBy  { get; init; }  = default!;
    public string UpdatedBy  { get; init; }  = default!;
    public DateTime UpdatedAt { get; set; }
}
