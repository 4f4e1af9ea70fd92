/*
 * Wraps a grammar grouping result as a lesson-level Grammar artifact, stores it through the
 * artifact service and returns the stored object.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Text.Json;

namespace RenraVel.Services
{
    public class AIGrammarArtifactService : IAIGrammarArtifactService
    {
        private readonly ILessonArtifactService _artifactSvc;

        public AIGrammarArtifactService(ILessonArtifactService artifactSvc)
            => _artifactSvc = artifactSvc;

        public async Task<LessonArtifact> SaveGrammarArtifactAsync(
               string lessonUid,
               GrammarGroupsResult result,
               string? htmlWholePage = null,
               string lang = "en",
               CancellationToken ct = default)
        {
            // The whole result is serialized as the artifact's data. It is tied to the lesson
            // rather than to one sentence, and it has no metadata.
            LessonArtifact artifact = new()
            {
                LessonUid = lessonUid,
                LessonItemUid = null,  // 這是課程層級的，不綁定特定句子
                Type = LessonArtifactType.Grammar,
                Lang = lang,                                     // UI 顯示用語言（如 "zh-TW"）
                DataJson = JsonSerializer.Serialize(result),                     // 直接把 result 序列化成 JSON
                HtmlBody = htmlWholePage,                                  // 如果没有「一页完整 HTML」需求，就留 null
                MetadataJson = null
            };

            // 呼叫 ILessonArtifactService.AddAsync 去把它存起來
            await _artifactSvc.AddAsync(artifact);
            // Returns the same instance that was passed to AddAsync.
            return artifact;
        }
    }
}
