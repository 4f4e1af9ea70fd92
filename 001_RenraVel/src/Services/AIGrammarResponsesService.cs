/*
 * Asks the model to group a lesson's sentences by grammar point, choosing only from the grammar
 * topic titles known for the target language. Sentence items are filtered, the topic titles are
 * fetched, and both feed the schema and the user payload. A single structured request is then
 * sent, and any failure in that request is rethrown as one wrapped exception.
 */
using System.Threading;
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Services;
using Zalrator.Domain.ValueObjects;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace RenraVel.Services
{
    public class AIGrammarResponsesService : IAIGrammarResponsesService
    {
        private readonly IAiResponsesRunnerFactory _factory;
        private readonly AiOptions _opts;
        private readonly IGrammarTopicService _grammarTopicService;

        public AIGrammarResponsesService(IAiResponsesRunnerFactory factory, IOptions<AiOptions> opts, IGrammarTopicService grammarTopicService = null!)
        {
            _factory = factory;
            _opts = opts.Value;
            _grammarTopicService = grammarTopicService;
        }

        /// <summary>
        /// 僅送「每句一行」給 AI，要求把句子依文法點數量歸類（每句可屬於多個群）
        /// </summary>
        public async Task<GrammarGroupsResult?> ExtractGrammarGroupsAsync(
            string lessonUid,
            List<LessonItem> sentenceItems,
            string langTarget,
            string langNative,
            int desiredGroups = 5,
            string model = "gpt-4o-mini",
            double temperature = 0.2,
            TimeSpan? timeout = null,
            CancellationToken ct = default
        )
        {
            // An empty list returns null before any runner is created or any topic is read.
            if (sentenceItems.Count == 0)
            {
                return null;
            }

            IAiResponsesRunner runner = _factory.Create();
            string targetLangName = LanguageMappings.GetEnglishName(langTarget);
            string nativeLangName = LanguageMappings.GetEnglishName(langNative);

            if (sentenceItems is null)
            {
                throw new ArgumentException("sentenceItems is null");
            }

            // Keeps only non-null Sentence items that have a non-blank uid. A null Target is sent
            // as an empty string.
            List<(string LessonItemUid, string Target)> sentencesForPayload = sentenceItems
                .Where(it => it is not null
                             && it.ItemType == LessonItemType.Sentence
                             && !string.IsNullOrWhiteSpace(it.LessonItemUid))
                .Select(it => (LessonItemUid: it.LessonItemUid, Target: it.Target ?? string.Empty))
                .ToList();

            // This exception is thrown outside the try block, so it reaches the caller unwrapped.
            if (sentencesForPayload.Count == 0)
            {
                throw new InvalidOperationException("沒有可用的句子可送進 AI（請確認句子 ItemUid / Target）。");
            }

            // ① 取到文法主題清單（只要 Title）
            IReadOnlyList<GrammarTopic> topics = await _grammarTopicService.GetListAsync(langTarget: langTarget);
            // Topic titles for the target language become the only group titles the schema
            // accepts.
            string[] topicTitles = topics
                .Select(t => t.TopicTitle)
                .ToArray();

            // ② 若沒有清單，安全回退（避免送空清單）
            if (topicTitles.Length == 0)
            {
                // The "Other" fallback keeps the schema's title list from ever being empty.
                topicTitles = new[] { "Other" };
            }

            // ③ 使用「一次定稿 schema」：直接含上面的 topicTitles
            object schema = GrammarSchema.BuildSchema(topicTitles);

            // ④ User payload 一併注入「指定群組」（提高穩定度）
            object userPayload = GrammarSchema.BuildUserPayload(lessonUid, sentencesForPayload, topicTitles, desiredGroups, GrammarSchema.BuildUserPrompt(targetLangName, nativeLangName));

            try
            {
                int seed = 0;
                // The request always uses temperature 0.1 and seed 0.
                GrammarGroupsResult result = await runner.GenerateAsync<GrammarGroupsResult>(route: "ai",
                                   langTarget: langTarget,
                                   lessonUid: lessonUid, schema: schema, system: GrammarSchema.BuildSystemPrompt(targetLangName, nativeLangName),
                                   user: userPayload, model: model, temperature: 0.1, seed: seed, timeout: timeout, ct: ct);
                return result;
            }
            catch (Exception ex)
            {
                // Every failure, cancellation included, surfaces as a plain Exception with the
                // original kept as InnerException. Callers that catch OperationCanceledException
                // will not see it at this level.
                throw new Exception("課文文法解析失敗", ex);
            }
        }
    }
}
