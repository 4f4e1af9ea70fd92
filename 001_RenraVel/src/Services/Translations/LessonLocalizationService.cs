using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Services.Translators;

namespace RenraVel.Services.Translations
{
    /// <summary>
    /// Translated form of one lesson item. TargetChunks is passed through unchanged, Native holds
    /// the translated sentence, and NativeChunks holds the translated chunks joined with a pipe, or
    /// the pipe join of an empty list for non-chunk items.
    /// </summary>
    public record LocalizedLessonItemDto(
        string ItemUid,
        string TargetChunks,
        string Native,
        string NativeChunks
    );

    /// <summary>
    /// API שכבת משרד-האמת: מחזיר טקסטים מקומיזיים לשיעור ולפריטיו.
    /// </summary>
    public sealed class LessonLocalizationService : ILessonLocalizationService
    {
        private readonly ILessonRepository _lessonRepo;
        private readonly ILessonItemRepository _itemRepo;
        private readonly IAITranslatorService _ts;

        public LessonLocalizationService(
            ILessonRepository lessonRepo,
            ILessonItemRepository itemRepo,
            IAITranslatorService ts)
        {
            _lessonRepo = lessonRepo;
            _itemRepo = itemRepo;
            _ts = ts;
        }

        public async Task<IReadOnlyList<LocalizedLessonDto>> GetLessonsLocalizedAsync(
            IEnumerable<string> lessonUids,
            string sourceLang,
            string transLang,
            CancellationToken ct = default)
        {
            List<(string LessonUid, string Title)> rows = await _lessonRepo.GetListByUidsAsync(lessonUids, ct);

            var reqs = rows
                .Select(x => new TranslationRequest(
                    "Lesson",
                    x.LessonUid,
                    "LessonTitle",
                    sourceLang,
                    transLang,
                    x.Title ?? "",
                    false,
                    null
                ))
                .ToList();

            var map = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);

            // ToDictionary throws on a duplicate key, so two rows sharing a LessonUid fail the
            // whole call here rather than yielding two entries.
            var reqIndex = reqs.ToDictionary(r => r.SourceUid);

            var output = rows
                .Select(x =>
                {
                    var req = reqIndex[x.LessonUid];
                    // A missing translation falls back to the original title, so TitleNative is
                    // never null. An empty title gives an empty string on both sides.
                    var translated = map.TryGetValue(req, out var v)
                        ? v
                        : x.Title ?? "";

                    return new LocalizedLessonDto(
                        LessonUid: x.LessonUid,
                        Title: x.Title ?? "",
                        TitleNative: translated
                    );
                })
                .ToList();

            return output;
        }

        // ----------------------------------------------------------------
        // ITEMS: NATIVE / CHUNKS
        // ----------------------------------------------------------------

        public async Task<IReadOnlyList<LocalizedLessonItemDto>> GetLessonItemsLocalizedAsync(
            IEnumerable<string> itemUids,
            string sourceLang,
            string transLang,
            CancellationToken ct = default)
        {
            var rows = await _itemRepo.GetListByUidsAsync(itemUids, ct);

            // טרנספורמציה לטוקנים לתרגום
            var sentenceReqs = new List<TranslationRequest>(rows.Count);
            var chunkReqs = new List<TranslationRequest>();

            // Each row produces exactly one sentence request. Only Sentence-type (chunked) rows also produce
            // one request per chunk, so an item without chunk requests has no entry in
            // chunkIndexByItem.
            foreach (var (ItemUid, TargetChunks, ItemType) in rows)
            {
                // משפט
                var targetSentence = ChunkingHelper.JoinChunksAsSentence(TargetChunks);
                sentenceReqs.Add(new TranslationRequest(
                    "LessonItem",
                    ItemUid,
                    "Target",
                    sourceLang,
                    transLang,
                    targetSentence,
                    false,
                    null
                ));

                // מקטעים (Chunks) — אם זה Chunks
                if (ItemType == LessonItemType.Sentence)
                {
                    var chunks = ChunkingHelper.SplitChunks(TargetChunks);
                    for (int i = 0; i < chunks.Length; i++)
                    {
                        // The chunk's position is stored as a string in SourceKey so it can be
                        // sorted back later. For a row with three chunks, SourceKey takes the values
                        // "0", "1" and "2".
                        chunkReqs.Add(new TranslationRequest(
                            "LessonItem",
                            ItemUid,
                            "TargetChunks",
                            sourceLang,
                            transLang,
                            chunks[i],
                            false,
                            i.ToString()   // אינדקס המקטע
                        ));
                    }
                }
            }

            // The two batches are awaited one after the other, so the chunk batch starts only
            // after the sentence batch finishes. An empty chunk list still makes a call.
            var sentenceMap = await _ts.GetOrTranslateBatchAsync(null, sentenceReqs, ct);
            var chunksMap = await _ts.GetOrTranslateBatchAsync(null, chunkReqs, ct);

            // מנדטת קומפוזיציה: Native (משפט) + NativeChunks (מקטעים)
            // אינדקס לפי ItemUid עבור משפטים
            var sentenceIndex = sentenceReqs.ToDictionary(r => r.SourceUid);

            var chunkIndexByItem = chunkReqs
                .GroupBy(r => r.SourceUid)
                .ToDictionary(g => g.Key, g => g.ToList());

            var output = new List<LocalizedLessonItemDto>(rows.Count);

            foreach (var (ItemUid, TargetChunks, ItemType) in rows)
            {
                // Native = תרגום משפט
                var sentenceReq = sentenceIndex[ItemUid];
                var nativeLocal = sentenceMap.TryGetValue(sentenceReq, out var s)
                    ? s
                    : ChunkingHelper.JoinChunksAsSentence(TargetChunks);

                // NativeChunks = אם יש Chunks — תרגום לכל מקטע
                var translatedChunks = new List<string>();
                if (chunkIndexByItem.TryGetValue(ItemUid, out var chunkReqsForItem))
                {
                    // כל מקטע יזוהה לפי index מתוך ה-SourceKey כדי לשמור על סדר מקורי
                    var orderedChunks = chunkReqsForItem
                        .OrderBy(r => int.Parse(r.SourceKey ?? "0"))
                        .ToList();

                    foreach (var cr in orderedChunks)
                    {
                        // An untranslated chunk keeps its source text, so the chunk count always
                        // matches the chunk count of the target text.
                        translatedChunks.Add(chunksMap.TryGetValue(cr, out var val)
                            ? val
                            : cr.SourceValue);
                    }
                }

                var nativeChunks = ChunkingHelper.JoinChunksWithPipe(translatedChunks);

                output.Add(new LocalizedLessonItemDto(
                    ItemUid: ItemUid,
                    TargetChunks: TargetChunks,
                    Native: nativeLocal,
                    NativeChunks: nativeChunks
                ));
            }

            return output;
        }
    }
}
