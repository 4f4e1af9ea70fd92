/*
 * Builds an ITranslatorProvider from optional provider, model and channel strings, each defaulting
 * to null.
 */
namespace RenraVel.Services.Translators;

public interface ITranslatorProviderFactory
{
    ITranslatorProvider Create(
        string? provider = null,
        string? model = null,
        string? channel = null,
        CancellationToken cd = default);
}
