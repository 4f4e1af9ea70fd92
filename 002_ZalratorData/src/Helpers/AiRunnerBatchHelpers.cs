/*
 * Expands prompt/message pairs into seven-field tuples that share one schema and the same optional
 * model, temperature, seed and timeout. Two overloads accept object or string messages; the string
 * form casts each message to object so both return the same tuple type. Results are materialized
 * with ToList, so the input sequence is enumerated once at call time.
 */
namespace Zalrator.Data.Helpers;

public static class AiRunnerBatchHelpers
{
    public static IReadOnlyList<(
        object Schema,
        string Prompt,
        object Message,
        string? Model,
        double? Temperature,
        int? Seed,
        TimeSpan? Timeout)>
    ToRunnerTuples(
        this IEnumerable<(string Prompt, object Message)> prompts,
        object schema,
        string? model = null,
        double? temperature = null,
        int? seed = null,
        TimeSpan? timeout = null)
    {
        // Each pair yields one tuple in input order, and null optional settings are copied through
        // as null.
        return prompts
            .Select(p => (
                Schema: schema,
                Prompt: p.Prompt,
                Message: p.Message,
                Model: model,
                Temperature: temperature,
                Seed: seed,
                Timeout: timeout))
            .ToList();
    }

    public static IReadOnlyList<(
        object Schema,
        string Prompt,
        object Message,
        string? Model,
        double? Temperature,
        int? Seed,
        TimeSpan? Timeout)>
    ToRunnerTuples(
        this IEnumerable<(string Prompt, string Message)> prompts,
        object schema,
        string? model = null,
        double? temperature = null,
        int? seed = null,
        TimeSpan? timeout = null)
    {
        return prompts
            .Select(p => (
                Schema: schema,
                Prompt: p.Prompt,
                Message: (object)p.Message, // string 轉物件
                Model: model,
                Temperature: temperature,
                Seed: seed,
                Timeout: timeout))
            .ToList();
    }
}
