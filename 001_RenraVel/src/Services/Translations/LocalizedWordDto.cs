using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.Translations;

/// <summary>
/// The definition is carried in both the target language and the native language.
/// </summary>
public record LocalizedWordDto(string WordId, string Lemma, string definitionTarget, string definitionNative);
