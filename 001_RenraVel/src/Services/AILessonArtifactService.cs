/*
 * Calls AIClient directly instead of going through a runner factory. RunStructuredAsync passes a
 * structured request straight through with temperature 0.2. SaveLessonItemAsync writes a lesson
 * item's two native texts as translation rows. GenerateGrammarAsync requests grammar groups with
 * no topic list. It stores the whole response as a lesson-level artifact with metadata and, if
 * asked, a combined HTML page.
 */
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Services;
using System.Net;
using System.Text.Json;

namespace RenraVel.Services
{
    public class AILessonArtifactService
    {
        private readonly AIClient _client;
        private readonly ILessonArtifactService _artifactService;
        private readonly TranslationService _translationService;

        public AILessonArtifactService(
            AIClient client,
            ILessonArtifactService artifactService,
            TranslationService translationService)
        {
            _client = client;
            _artifactService = artifactService;
            _translationService = translationService;
        }

        /// <summary>
        /// The request is sent with temperature 0.2 and the given seed.
        /// </summary>
        public Task<ResponsesResult<T>> RunStructuredAsync<T>(
            string lessonUid,
            object schema,
            string sysPrompt,
            object userPayload,
            string model = "gpt-4o-mini",
            int seed = 0)
            => _client.GenerateAsync<T>(schema, sysPrompt, userPayload, model, 0.2, seed);

        /// <summary>
        /// The two writes run one after the other. Native is stored under the Target type and
        /// NativeChunks under the TargetChunks type. If the first write throws, the second is not
        /// attempted.
        /// </summary>
        public async Task SaveLessonItemAsync(LessonItem item, string langTarget, string langNative)
        {
            await _translationService.AddOrUpdateAsync(langTarget, langNative, item.LessonUid, TranslationEntityType.LessonItem, TranslateTargetType.Target, item.LessonItemUid, item.Native, "");
            await _translationService.AddOrUpdateAsync(langTarget, langNative, item.LessonUid, TranslationEntityType.LessonItem, TranslateTargetType.TargetChunks, item.LessonItemUid, item.NativeChunks, "");
        }

        public async Task<LessonArtifact> GenerateGrammarAsync(
            string lessonUid,
            IEnumerable<(string LessonItemUid, string Target)> sentences,
            string langTarget,              // 句子語言（例如 "en"）
            string langNative,              // 介面語言（例如 "zh-TW"）
            int desiredGroups = 5,
            string model = "gpt-4o-mini",
            bool saveWholePageHtml = false)
        {
            // Unlike AIGrammarResponsesService, this call sends an empty topic list and no user
            // prompt. The language codes also go to the system prompt as they are, not as English
            // names.
            var payload = GrammarSchema.BuildUserPayload(lessonUid, sentences, Array.Empty<string>(), desiredGroups, null);
            var sysPrompt = GrammarSchema.BuildSystemPrompt(langTarget, langNative);
            var schema = GrammarSchema.BuildSchema(Array.Empty<string>());

            // Temperature 0.2 and seed 42 are fixed.
            ResponsesResult<GrammarGroupsResult> resp = await _client.GenerateAsync<GrammarGroupsResult>(
                schema, sysPrompt, payload, model, 0.2, 42);

            string? combinedHtml = saveWholePageHtml ? CombineHtmlBodies(resp.Data) : null;

            // DataJson holds the serialized response wrapper, not just its Data. Lang is the
            // sentence language, and the metadata records the model, the group count and the save
            // time.
            LessonArtifact artifact = new()
            {
                LessonUid = lessonUid,
                LessonItemUid = null,     // 整課層級
                Type = LessonArtifactType.Grammar,
                Lang = langTarget,
                DataJson = JsonSerializer.Serialize(resp), // 直接結構化保存
                HtmlBody = combinedHtml,                 // 如需把友善的 HTML 也存一份可以開
                MetadataJson = JsonSerializer.Serialize(new
                {
                    model, desiredGroups,
                    savedAt = DateTime.UtcNow
                }),
                CreatedAt = DateTime.UtcNow
            };

            await _artifactService.AddAsync(artifact);
            return artifact;
        }

        /// <summary>
        /// Builds one section for each group whose HtmlBody is not blank. GroupId and Title are
        /// HTML-encoded, while HtmlBody is inserted as it is. With two groups, one of them blank,
        /// the result is a single section. With no usable groups it is an empty string.
        /// </summary>
        private static string CombineHtmlBodies(GrammarGroupsResult result)
        {
            // 每個文法群組包成一個 section 段落容器
            List<string> parts = new List<string>();
            foreach (GrammarGroup g in result.Groups)
            {
                if (!string.IsNullOrWhiteSpace(g.HtmlBody))
                {
                    parts.Add($@"    <section data-grammar-group=""{WebUtility.HtmlEncode(g.GroupId)}"">
      <h2>{WebUtility.HtmlEncode(g.Title)}</h2>
      {g.HtmlBody}
    </section>");
                }
            }
            return string.Join(Environment.NewLine, parts);
        }
    }
}
