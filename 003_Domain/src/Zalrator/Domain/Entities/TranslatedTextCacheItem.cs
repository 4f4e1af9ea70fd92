using System;

namespace Zalrator.Domain.Entities
{
    /// <summary>What a TranslatedTextCache lookup hands out: the translation and where it came from.</summary>
    public sealed record TranslatedTextCacheItem(string TranslatedText, string Provider, string? Model, DateTime UpdatedAt);
}
