/*
 * Contract that groups a lesson's sentence items into grammar groups, five by default. It takes
 * target and native language codes, a model, a low default temperature of 0.2 and an optional
 * timeout.
 */
using System.Text.Json;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface IAIGrammarResponsesService
    {
        Task<GrammarGroupsResult> ExtractGrammarGroupsAsync(
            string lessonUid,
            List<LessonItem> sentenceItems,
            string langTarget,                  // "en"/"ja"/...
            string langNative,                  // "ko"/"en"/...
            int desiredGroups = 5,
            string model = "gpt-4o-mini",
            double temperature = 0.2,
            TimeSpan? timeout = null,
            CancellationToken ct = default);
    }

}
