namespace RenraVel.Services.Translators;


/// <summary>
/// Translates the inner text of a given HTML document using a custom
/// translation delegate. Preserves all HTML structure and tags.
/// </summary>
public interface IHtmlDomTranslator
{
    /// <summary>
    /// Translates the inner text content of <paramref name="html"/> using the provided
    /// delegate.
    /// </summary>
    /// <param name="html">Source HTML string.</param>
    /// <param name="transLang">Target language.</param>
    /// <param name="sourceLang">Source language.</param>
    /// <param name="translateBatch">
    /// Delegate that receives a batch of plain text strings and returns their
    /// translated equivalents in the same order.
    /// </param>
    /// <param name="ct">Cancellation token.</param>
    public Task<string> TranslateAsync(string html, string transLang, string sourceLang, Func<IReadOnlyList<string>, Task<IReadOnlyList<string>>> translateBatch, CancellationToken ct = default);
}
