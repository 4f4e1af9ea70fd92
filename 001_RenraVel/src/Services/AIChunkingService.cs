/*
 * Turns raw lesson text into ordered sentence lesson items. SplitBySentenceWithMax cuts the text
 * at sentence punctuation into parts of bounded length, and each part becomes one request with the
 * same schema, system prompt, model and settings. The runner sends these requests with limited
 * concurrency. Each result's items are sorted by their Number and appended in the order the
 * results come back, then numbered from 1 across all parts. Each speaker name is matched against
 * the Speakers list to get a voice id. No translations are stored here; the lesson's save stores
 * them.
 */
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Services;
using Zalrator.Domain.ValueObjects;
using Microsoft.Extensions.Options;
using RenraVel.ViewModels;
using System.Collections.ObjectModel;
using System.Threading;

namespace RenraVel.Services
{
    /// <summary>
    /// Turns raw lesson text into ordered sentence items. It splits the text into parts and asks the
    /// model to chunk each part; each item carries its translations, which are stored with the lesson.
    /// </summary>
    public class AIChunkingService : IAIChunkingService
    {
        /// <summary>
        /// Creates a new runner on every call to AnalyzeAndCreateLessonItemsV2Async, so no runner
        /// state is carried between lessons.
        /// </summary>
        private readonly IAiResponsesRunnerFactory _factory;
        private readonly AiOptions _opts;
        private readonly ITranslationService _translationService;

        public AIChunkingService(
            IAiResponsesRunnerFactory factory,
            IOptions<AiOptions> opts,
            ITranslationService translationService)
        {
            _factory = factory;
            _opts = opts.Value;
            _translationService = translationService;
        }

        public async Task<List<LessonItem>> AnalyzeAndCreateLessonItemsV2Async(
            string lessonUid,
            string langTarget,
            string langNative,
            string contextRaw,
            LessonType lessonType,
            string model = "gpt-4o-mini",
            ObservableCollection<SpeakerVoiceOption> Speakers = null!,
            int maxCharsPerPart = 4000,
            int maxConcurrency = 2,
            int requestTimeoutMinutes = 8,
            CancellationToken ct = default
        )
        {
            // A fresh runner is created for this lesson, and every part request goes through it.
            IAiResponsesRunner runner = _factory.Create();
            string targetLangName = LanguageMappings.GetEnglishName(langTarget);
            // A null langNative passes a null native name to the prompt builder rather than
            // failing in the language lookup.
            string? maybeEnglishNativeLangName = langNative is null ? null : LanguageMappings.GetEnglishName(langNative);
            string? sys = ChunkingPrompts.BuildSystemPrompt(targetLangName, maybeEnglishNativeLangName, lessonType);

            object schema = ChunkingSchemaV2.Schema;
            // Blank or whitespace-only text yields no parts, so no requests are made and an empty
            // list is returned. With the default of 4000, a 9000-character text splits into at
            // least three parts.
            var parts = SplitBySentenceWithMax(contextRaw, maxCharsPerPart).ToList();
            // The timeout has a floor of one minute: a value of 0 or below becomes 1 minute.
            TimeSpan perRequestTimeout = TimeSpan.FromMinutes(Math.Max(1, requestTimeoutMinutes));
            // Only the user payload differs between works. Temperature 0.1 and seed 42 are fixed
            // for every part, whatever the caller passes.
            var works = parts
                .Select(p => (schema, sys, u: (object)ChunkingPrompts.BuildUserPayload(p), model, temp: 0.1, seed: 42, timeout: (TimeSpan?)perRequestTimeout))
                .ToList();

            var results = await runner.GenerateManyAsync<ChunkingResultV2>(
                route: "ai",
                langTarget: langTarget,
                lessonUid: lessonUid,
                works,
                maxConcurrency: maxConcurrency,
                ct: ct);

            // ✅ 照 parts 分批的結果，依序合併每個 part 內的 items（保序）
            var allItems = new List<ChunkedUtteranceV2>();
            // A null result, or one with no items, is skipped. A part that returns nothing adds no
            // items, and the numbering still runs on without a gap.
            foreach (ChunkingResultV2? v2 in results)
            {
                if (v2?.Items is null || v2.Items.Count == 0)
                {
                    continue;
                }

                // Number is used to order items only within one part. Numbers from different parts
                // are never compared.
                allItems.AddRange(v2.Items.OrderBy(x => x.Number));
            }

            // The counter runs across all parts, so OrderNo is continuous. If part one gives 3
            // items and part two gives 2, they get 1 to 5.
            int order = 0;
            List<LessonItem> lessonItems = new List<LessonItem>();
            foreach (var sentence in allItems)
            {
                order++;
                // Every item gets a new GUID, so running the same text twice produces different
                // uids.
                string itemUid = Guid.NewGuid().ToString();

                // 依 langTarget / Native 找 speaker 配音設定（只取 voiceId）
                string targetVoice = Speakers is null ? "" : ResolveTargetVoiceFor(Speakers, sentence.Speaker);
                // The native voice was for the translations stored here; the lesson's save now stores
                // them with a voice of its own, so it is not used.
                string nativeVoice = Speakers is null ? "" : ResolveNativeVoiceFor(Speakers, sentence.Speaker);

                // Curly right quotes in TargetChunks become straight apostrophes. Null fields from
                // the model become empty strings.
                LessonItem item = new LessonItem
                {
                    LessonItemUid = itemUid,
                    LessonUid = lessonUid,
                    ItemType = LessonItemType.Sentence,
                    OrderNo = order,
                    Speaker = sentence.Speaker ?? string.Empty,
                    TargetChunks = (sentence.TargetChunks ?? string.Empty).Replace('’', '\''),
                    Native = sentence.Native ?? string.Empty,
                    NativeChunks = sentence.NativeChunks ?? string.Empty,
                    TargetVoice = targetVoice,
                    CreatedAt = DateTime.UtcNow
                };
                // No translation is stored here: a translation belongs to its lesson's row, which
                // does not exist until the lesson is saved; the save stores the item's translations.
                lessonItems.Add(item);
            }
            return lessonItems;
        }

        /// <summary>
        /// Takes the first row whose Speaker equals the name exactly, using case-sensitive string
        /// equality. It returns "" when there is no such row or no target voice is selected.
        /// </summary>
        private string ResolveTargetVoiceFor(ObservableCollection<SpeakerVoiceOption> Speakers, string speaker)
        {
            SpeakerVoiceOption? row = Speakers.FirstOrDefault(x => x.Speaker == speaker);
            if (row is null)
            {
                return "";
            }

            return row.SelectedTargetVoice?.Value ?? "";
        }

        /// <summary>
        /// 依句子界限切區塊，同時不超過 maxLen。對於極長的無標點/超長句，會回退到安全切割。
        /// 去除「跨越任何句界的 overlap」，避免下一段開頭重複上一段結尾。
        /// </summary>
        private static IEnumerable<string> SplitBySentenceWithMax(
            string text,
            int maxLen,
            char[] sentenceDelimiters = null)
        {
            // The 300-character floor on maxLen below means a caller's value of 100 still allows
            // chunks of up to 300 characters.
            if (string.IsNullOrWhiteSpace(text))
            {
                yield break;
            }

            // 常見句尾標點（中英）
            if (sentenceDelimiters == null)
            {
                sentenceDelimiters = new[] { '.', '。', '?', '!', '？', '！' };
            }

            // 區塊長度下限
            maxLen = Math.Max(300, maxLen);

            // ---- 先大略以句子為單位切 ----
            var sentences = new List<string>();
            var buffer = new System.Text.StringBuilder(text.Length);

            // Each delimiter stays at the end of its own sentence. "Hi. Yo" becomes "Hi." and "
            // Yo", and "?!" splits into "?" and a lone "!".
            foreach (char ch in text)
            {
                buffer.Append(ch);
                if (sentenceDelimiters.Contains(ch))
                {
                    sentences.Add(buffer.ToString());
                    buffer.Clear();
                }
            }
            // Trailing text that has no closing punctuation still becomes a sentence, so no input
            // is dropped.
            if (buffer.Length > 0)
            {
                sentences.Add(buffer.ToString());                // 尾端不是標點的那段
            }
            // ---- 聚合逐句直到接近 maxLen；超長句子走安全回退（去掉 overlap） ----

            var chunk = new System.Text.StringBuilder();
            // Sentences are gathered until the next one would overflow. With maxLen 300, a chunk
            // of 250 and a sentence of 80 give 330, so the 250 is emitted and the 80 starts a new
            // chunk.
            foreach (var s in sentences)
            {
                // 加上這一句會超長時，先把當前 chunk 吐出去；若這句本身超長，再安全切這句（不帶任何 overlap）
                if (chunk.Length + s.Length > maxLen)
                {
                    if (chunk.Length > 0)
                    {
                        yield return chunk.ToString().Trim();
                        chunk.Clear();
                    }

                    // A single sentence longer than maxLen is cut into fixed slices that may split
                    // words. For 700 characters with maxLen 300, the slices are 300, 300 and 100.
                    // Each slice is trimmed, so an emitted piece can be shorter than its slice.
                    if (s.Length > maxLen)
                    {
                        int start = 0;
                        while (start < s.Length)
                        {
                            int take = Math.Min(maxLen, s.Length - start);
                            yield return s.Substring(start, take).Trim();
                            start += take;
                        }
                        continue; // 處理完超長句換下一句
                    }
                }

                // 正常聚合
                chunk.Append(s);
            }

            // Emits whatever remains after the last sentence. Trimming removes the spaces that
            // followed the delimiters.
            if (chunk.Length > 0)
            {
                yield return chunk.ToString().Trim();
            }
        }

        /// <summary>
        /// Works the same way as ResolveTargetVoiceFor but reads the selected native voice. It
        /// returns "" when there is no match or no voice is selected.
        /// </summary>
        private string ResolveNativeVoiceFor(ObservableCollection<SpeakerVoiceOption> Speakers, string speaker)
        {
            SpeakerVoiceOption? row = Speakers.FirstOrDefault(x => x.Speaker == speaker);
            if (row is null)
            {
                return "";
            }

            return row.SelectedNativeVoice?.Value ?? "";
        }
    }
}
