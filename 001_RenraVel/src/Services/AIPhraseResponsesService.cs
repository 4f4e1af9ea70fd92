/*
 * Extracts key phrases from a lesson's sentences and turns them into Phrase lesson items, each
 * linked to one source sentence. ExtractLessonPhrasesAsync makes a single request: it filters the
 * sentences, sends them with an exclusion list and a target count, and numbers the returned
 * phrases from 1. GeneratePhrasesUntilAsync calls it repeatedly, asking only for the count still
 * missing. It drops blank phrases and any already in the caller's exclusion set, and adds each
 * accepted phrase to that set, so later rounds exclude it too. It stops after a set number of
 * rounds, once enough phrases are gathered, or when a round returns nothing.
 */
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Services;
using Zalrator.Domain.ValueObjects;
using Microsoft.Extensions.Options;

namespace RenraVel.Services
{
    public class AIPhraseResponsesService : IAIPhraseResponsesService
    {
        private readonly IAiResponsesRunnerFactory _factory;
        private readonly AiOptions _opts;

        public AIPhraseResponsesService(IAiResponsesRunnerFactory factory, IOptions<AiOptions> opts)
        {
            _factory = factory;
            _opts = opts.Value;
        }

        public async Task<List<LessonItem>> ExtractLessonPhrasesAsync(
            string lessonUid,
            List<LessonItem> sentenceItems,
            string langTarget,
            string langNative,
            int desiredCount,
            string ownerId,
            string userId,
            IEnumerable<string>? excludePhrases = null,
            int minCountAcrossSentences = 1,
            string model = "gpt-4o-mini",
            double temperature = 0.2,
            TimeSpan? timeout = null,
            CancellationToken ct = default)
        {
            // An empty list returns an empty result without any request.
            if (sentenceItems.Count == 0)
            {
                return new List<LessonItem>();
            }

            IAiResponsesRunner runner = _factory.Create();
            string targetLangName = LanguageMappings.GetEnglishName(langTarget);
            string nativeLangName = LanguageMappings.GetEnglishName(langNative);

            // Uses the same filter as the grammar request: non-null Sentence items with a
            // non-blank uid, and a null Target becomes "".
            List<(string LessonItemUid, string Target)>? sentencesForPayload = sentenceItems?
                .Where(it => it is not null
                             && it.ItemType == LessonItemType.Sentence
                             && !string.IsNullOrWhiteSpace(it.LessonItemUid))
                .Select(it => (LessonItemUid: it.LessonItemUid, Target: it.Target ?? string.Empty))
                .ToList();

            // If no usable sentence remains, an InvalidOperationException is thrown.
            if (sentencesForPayload is not { Count: > 0 })
            {
                throw new InvalidOperationException("沒有可用的句子可送進 AI（請確認句子 ItemUid、ItemType、Target）。");
            }

            // A null exclusion list is sent as an empty array. The desired count and minimum
            // sentence count go into the payload for the model to follow.
            object userPayload = LessonPhraseSchema.BuildUserPayload(lessonUid, sentencesForPayload, excludePhrases ?? Array.Empty<string>(), desiredCount, minCountAcrossSentences);

            // The seed is 0 on every call, so repeated rounds differ only through the growing
            // exclusion list.
            int seed = 0;
            PhrasesResult? result = await runner.GenerateAsync<PhrasesResult>(route: "ai", langTarget: langTarget, lessonUid: lessonUid,
                                              schema: LessonPhraseSchema.Schema,
                                              system: LessonPhraseSchema.BuildSystemPrompt(targetLangName, nativeLangName),
                                              user: userPayload,
                                              model: model,
                                              temperature: temperature,
                                              seed: seed,
                                              timeout: timeout,
                                              ct: ct);

            List<LessonItem> results = new List<LessonItem>();
            int counter = 0;
            // Returned phrases are numbered 1 to n in the order received. Phrases from separate
            // calls therefore each start again at 1.
            foreach (LessonPhraseItem p in result.Phrases)
            {
                counter++;
                // Only the first linked sentence is kept. A phrase with no linked sentence gets
                // "".
                string firstSentenceUid = p.SentenceItemUids?.FirstOrDefault() ?? "";
                results.Add(new LessonItem
                {
                    LessonItemUid = Guid.NewGuid().ToString(),
                    LessonUid = lessonUid,
                    ItemType = LessonItemType.Phrase,
                    OrderNo = counter,
                    SentenceItemUid = firstSentenceUid,
                    TargetChunks = p.Phrase,
                    Native = p.Native,
                    NativeChunks = p.Native,    // 先用 Native
                    OwnerId = ownerId,
                    CreatedBy = userId,
                    UpdatedBy = userId,
                    CreatedAt = DateTime.UtcNow
                });
            }

            return results;
        }

        /// <summary>
        /// Mutates the caller's excludePhrases, which ends up holding every phrase key accepted
        /// here.
        /// </summary>
        public async Task<List<LessonItem>> GeneratePhrasesUntilAsync(
            string lessonUid,
            List<LessonItem> sentenceItems,
            string langTarget,
            string langNative,
            int desiredCount,
            string ownerId,
            string userId,
            HashSet<string> excludePhrases,       // 已有的，不能重複
            int maxRounds = 3,
            int minCountAcrossSentences = 1,
            string model = "gpt-4o-mini",
            double temperature = 0.2,
            TimeSpan? timeout = null,
            CancellationToken ct = default)
        {
            List<LessonItem> all = new List<LessonItem>();
            int round = 0;

            // A maxRounds of 0 makes no request and returns an empty list.
            while (round < maxRounds && all.Count < desiredCount)
            {
                // Asks only for the shortfall. With 10 desired and 6 collected, the next round
                // asks for 4.
                int remain = desiredCount - all.Count;
                List<LessonItem> roundItems = await ExtractLessonPhrasesAsync(
                    lessonUid: lessonUid,
                    sentenceItems: sentenceItems,
                    langTarget: langTarget,
                    langNative: langNative,
                    desiredCount: remain,
                    ownerId: ownerId,
                    userId: userId,
                    excludePhrases: excludePhrases,
                    minCountAcrossSentences: minCountAcrossSentences,
                    model: model,
                    temperature: temperature,
                    timeout: timeout,
                    ct: ct);

                // 去重並加入
                foreach (LessonItem it in roundItems)
                {
                    // The key is the lowercase Target. Under the default comparer, a caller's
                    // entries match only if they were stored in lowercase. Add returns false for
                    // duplicates, so a phrase seen earlier, even within the same round, is
                    // dropped.
                    string key = (it.Target ?? "").ToLowerInvariant();
                    if (!string.IsNullOrWhiteSpace(key) && excludePhrases.Add(key))
                    {
                        all.Add(it);
                    }
                }

                // AI 若給不齊，就不要死等；繼續下一輪（但排除清單已更新）
                if (roundItems.Count == 0)
                {
                    break; // 沒給出任何東西，直接結束
                }

                // A round made up only of duplicates still counts toward maxRounds but does not
                // end the loop.
                round++;
            }

            return all;
        }
    }
}
