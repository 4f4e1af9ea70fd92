/*
 * Contract that stores a lesson's GrammarGroupsResult as a LessonArtifact and returns it.
 * Whole-page HTML is optional, and the language defaults to "en".
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Infrastructure;
using RenraVel.Repositories;
using System.Text.Json;

namespace RenraVel.Services
{
    public interface IAIGrammarArtifactService
    {
        Task<LessonArtifact> SaveGrammarArtifactAsync(
            string lessonUid,
            GrammarGroupsResult result,
            string? htmlWholePage = null,
            string lang = "en",
            CancellationToken ct = default);
    }
}
