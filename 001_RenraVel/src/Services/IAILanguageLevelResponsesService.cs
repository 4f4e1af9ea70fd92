/*
 * Contract that returns a language-level string for a lesson's text in the target language. Model,
 * temperature (default 0), seed and timeout are optional.
 */
using System.Text.Json;

namespace RenraVel.Services
{

    public interface IAILanguageLevelResponsesService
    {
        Task<string> GetLanguageLevelAsync(
            string lessonUid,
            string text,
            string langTarget,
            string model = null,
            double temperature = 0.0,
            int seed = 0,
            TimeSpan? timeout = null,
            CancellationToken ct = default);
    }
}
