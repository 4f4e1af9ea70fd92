/*
 * Holds one call's deserialized data, its token counts and the model name reported back.
 */
namespace Zalrator.Domain.Services
{
    public sealed record ResponsesResult<T>(
        T Data,
        int InputTokens,
        int OutputTokens,
        int TotalTokens,
        string RawModel
    );
}
