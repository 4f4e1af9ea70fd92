/*
 * Contract for AI generation that yields typed results, for a single prompt or a batch; each call
 * is tagged with a route, target language and lesson uid.
 */
namespace RenraVel.Services
{
    public interface IAiResponsesRunner
    {
        Task<T> GenerateAsync<T>(
            string route,
            string langTarget,
            string lessonUid,
            object schema,
            string system,
            object user,
            string? model = null,
            double? temperature = null,
            int? seed = null,
            TimeSpan? timeout = null,
            CancellationToken ct = default);

        /// <summary>
        /// In the batch form each tuple carries its own model, temperature and seed, while the
        /// concurrency and retry caps apply to the whole list.
        /// </summary>
        Task<IReadOnlyList<T>> GenerateManyAsync<T>(
            string route,
            string langTarget,
            string lessonUid,
            IReadOnlyList<(object schema,
                            string system,
                            object user,
                            string model,
                            double temperature,
                            int seed,
                            TimeSpan? timeout)> prompts,
            int maxConcurrency = 3,
            int maxRetries = 1,
            CancellationToken ct = default);
    }
}
