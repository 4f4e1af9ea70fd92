using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.Translations;

/// <summary>
/// A word with its definition and example in the requested language (the source text where no
/// translation is available).
/// </summary>
public record LocalizedWordDto(string WordId, string Lemma, string Definition, string Example);
