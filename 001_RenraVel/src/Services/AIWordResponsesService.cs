/*
 * Turns lesson sentences into vocabulary items and word entries, using an AI runner obtained from
 * IAiResponsesRunnerFactory on each call. ExtractLessonNewWordsAsync sends sentence items under
 * the "ai" route and maps the returned words to new Word-type LessonItems. GenerateWordsUntilAsync
 * repeats that in rounds, growing a caller-owned exclusion set, until enough distinct words are
 * collected. GenerateWordsInfoAsync sends words under the "aiwords" route, upserts one WordLexeme
 * per distinct lexeme id through the repository, then builds Word records keyed by
 * SenseKeyBuilder; GenerateWordInfoAsync is its single-item form.
 */
using System.Text.Json;
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ValueObjects;
using RenraVel.Models;
using Microsoft.Extensions.Options;

namespace RenraVel.Services;

public class AIWordResponsesService : IAIWordResponsesService
{
    private readonly IAiResponsesRunnerFactory _factory;
    private readonly IWordLexemeRepository _wlRepo;
    private readonly AiOptions _opts;
    public AIWordResponsesService(
        IAiResponsesRunnerFactory factory,
        IWordLexemeRepository wlRepo,
        IOptions<AiOptions> opts)
    {
        _wlRepo = wlRepo;
        _factory = factory;
        _opts = opts.Value;
    }

    /// <summary>
    /// 課程 AI 解析，只會需要 1 個 Items，來保留原資料
    /// </summary>
    public async Task<List<LessonItem>> ExtractLessonNewWordsAsync(
        string lessonUid,
        List<LessonItem> sentenceItems,
        string langTarget,
        string langNative,
        LessonItemType type,
        int count,
        string ownerId,
        string userId,
        IEnumerable<string>? excludeTerms = null,
        string model = "gpt-4o-mini",
        double temperature = 0.2,
        TimeSpan? timeout = null, CancellationToken ct = default)
    {
        // An empty list returns an empty result before any runner is created or AI call is made.
        if (sentenceItems.Count == 0)
            return new();

        // Null hints mean channel, provider and model all come from configuration on every call.
        var runner = _factory.Create(null, null, null);

        // 把語言代碼轉成英文名稱（prompt 只吃英文名）
        var tgtEn = LanguageMappings.GetEnglishName(langTarget);
        // The prompt gets English names for both languages, while the raw target code still goes
        // to the runner.
        var natEn = LanguageMappings.GetEnglishName(langNative);

        // 1) 依類型切換 schema + prompt
        if (type != LessonItemType.Word)
            throw new NotSupportedException("目前此服務僅支援 LessonItemType.Word。");

        // 2) 推導 lessonUid 與句子清單
        if (sentenceItems == null)
            throw new ArgumentException("sentenceItems is null（請先完成 Chunking）。");

        // Keeps only non-null Sentence items with a non-blank uid, pairing each uid with its
        // Target text or an empty string; returned words point back to these through
        // SentenceItemUid.
        var sentences = sentenceItems?
                          .Where(it => it is not null && it.ItemType == LessonItemType.Sentence && !string.IsNullOrWhiteSpace(it.LessonItemUid))
                          .Select(it => (it.LessonItemUid!, it.Target ?? string.Empty))
                          .ToList();
        // Having no usable sentences, e.g. when only Word items are passed in, throws rather than
        // returning an empty list.
        if (sentences.Count == 0)
            throw new InvalidOperationException("沒有可用的句子可送進 AI（請確認句子 ItemUid、ItemType、Target）。");


        // A null excludeTerms becomes an empty list; count is the number of words requested in
        // this call.
        var payload = LessonWordsSchema.BuildUserPayload(lessonUid, sentences, excludeTerms ?? Array.Empty<string>(), count);
        // The seed is fixed at 0 on every call rather than taken from a parameter.
        int seed = 0;
        var result = await runner.GenerateAsync<LessonWordsResult>(
            route: "ai",
            langTarget: langTarget,
            lessonUid: lessonUid,
            schema: LessonWordsSchema.Schema,
            system: LessonWordsSchema.BuildSystemPrompt(tgtEn, natEn),
            user: payload,
            model: model,      // null => 走 factory 預設（Cloud 用 DB 設定、Direct 用本機 gpt-4o-mini）
            temperature: temperature,
            seed: seed,
            timeout: timeout,
            ct: ct
        );

        // 4) 回傳 LessonItem 清單
        var words = new List<LessonItem>();
        // OrderNo starts at 1 and follows the order of result.Words.
        var i = 0;
        foreach (var w in result.Words)
        {
            i++;
            // A fresh GUID per item means repeated calls for the same lesson produce new uids
            // rather than matching earlier items.
            var itemUid = Guid.NewGuid().ToString();
            words.Add(new LessonItem
            {
                LessonItemUid = itemUid,
                LessonUid = lessonUid,
                ItemType = type,
                OrderNo = i,
                SentenceItemUid = w.SentenceItemUid,
                TargetChunks = w.Target,  // 之後 Normalize 會填，但1) 須傳回LessonItem參數，2) 須依靠LessonItemType
                Lemma = w.Lemma,
                Native = w.Native,        // 之後 Normalize 會填，但1) 須傳回LessonItem參數，2) 須依靠LessonItemType
                NativeChunks = w.Native,
                OwnerId = ownerId,
                CreatedBy = userId,
                UpdatedBy = userId,
                CreatedAt = DateTime.UtcNow,

            });
        }

        return words;
    }

    public async Task<List<LessonItem>> GenerateWordsUntilAsync(
        IAIWordResponsesService svc,
        string lessonUid,
        List<LessonItem> sentenceItems,
        string langTarget,
        string langNative,
        int desiredCount,
        string ownerId,
        string userId,
        HashSet<string> exclude,     // key 用 Target 小寫
        string model = "gpt-4o-mini",
        int maxRounds = 3,
        CancellationToken ct = default)
    {
        var all = new List<LessonItem>();
        int round = 0;

        // Each round asks only for the shortfall; e.g. desiredCount 10 with 6 new words in round
        // one asks for 4 in round two.
        while (round < maxRounds && all.Count < desiredCount)
        {
            int need = desiredCount - all.Count;

            var batch = await ExtractLessonNewWordsAsync(
                lessonUid,
                sentenceItems,
                langTarget,
                langNative,
                LessonItemType.Word,
                count: need,
                ownerId: ownerId,
                userId: userId,
                excludeTerms: exclude,   // ← 直接順手排除
                model: model,
                temperature: 0.2,
                ct: ct
                );

            // 二次防線：若 exclude 未包含原 Target（特殊情況），再過濾一次
            foreach (var w in batch)
            {
                // Lower-casing with the invariant culture makes "Apple" and "apple" the same key.
                var key = w.Target.ToLowerInvariant();
                // Add both tests the key and records it in the caller's set, so later rounds send
                // it as an exclusion too. Nothing is trimmed, so a batch larger than requested can
                // leave more than desiredCount items.
                if (exclude.Add(key))       // First time only
                    all.Add(w);
            }

            // A batch made only of duplicates still counts as a round, so the loop ends after
            // maxRounds even if nothing new is kept.
            if (batch.Count == 0) break;     // 模型沒產新詞，避免死循環
            round++;
        }
        return all;
    }

    /// <summary>
    /// 取得單字資訊
    /// </summary>
    public async Task<List<Word>> GenerateWordsInfoAsync(
        string lessonUid,
        List<LessonItem> lessonWords,
        string langTarget, string langNative,
        List<string> fields,
        string model, 
        CancellationToken ct = default)
    {
        // Runner chosen from configuration per call, as in ExtractLessonNewWordsAsync.
        var runner = _factory.Create(null, null, null);

        // fields selects which details are requested; here the system prompt receives the language
        // codes as given, not English names.
        var payload = WordsSchema.BuildUserPayload(lessonWords, langTarget, langNative, fields);
        var result = await runner.GenerateAsync<WordsResult>(
            route: "aiwords",
            langTarget: langTarget,
            lessonUid: lessonUid,
            schema: WordsSchema.Schema,
            system: WordsSchema.BuildSystemPrompt(langTarget, langNative),
            user: payload,
            model: model      // null => 走 factory 預設（Cloud 用 DB 設定、Direct 用本機 gpt-4o-mini）
        );

        // ✅ 確保 WordLexeme 存在
        var userId = UserSession.Instance.UserId;
        // One lemma per lexeme id: the first word in each group decides, using its Lemma or, if
        // blank, its Target, normalized by LexemeHelper. Ids compare ordinally, so ids differing
        // only in case stay separate, and blank ids are left out.
        var lemmaByLexemeId = result.Words
            .Where(x => !string.IsNullOrWhiteSpace(x.LexemeId))
            .GroupBy(x => x.LexemeId)
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    var raw = string.IsNullOrWhiteSpace(g.First().Lemma) ? g.First().Target : g.First().Lemma;
                    return LexemeHelper.NormalizeSurface(raw);
                },
                StringComparer.Ordinal);

        // Lexemes are upserted one by one, and all of them before any Word is built.
        foreach (var (lexemeId, lemma) in lemmaByLexemeId)
        {
            await _wlRepo.UpsertAsync(new WordLexeme
            {
                LexemeId = lexemeId,
                LangTarget = langTarget,
                Lemma = lemma,
                CreatedBy = userId,
                UpdatedBy = userId,
            }, ct);
        }

        // --- POS 已改在 Normalize(LangTarget, LangNative) 裡做規範化 ---
        var outList = new List<Word>();
        // The same key goes into both the sense id and the Provider field of every Word.
        string providerKey = "open_ai";
        foreach (var w in result.Words)
        {
            // Words without a lexeme id are dropped, and each kept Word takes its group's lemma,
            // not necessarily one derived from its own fields.
            if (!string.IsNullOrWhiteSpace(w.LexemeId) && lemmaByLexemeId.TryGetValue(w.LexemeId, out var lemma))
            {
                // The id is built from provider, languages, POS, lemma and native meaning, with
                // the definition always empty. As a result, the same sense gets the same WordId
                // even when the definition or example changes.
                var wordId = SenseKeyBuilder.Build(
                    provider: providerKey,
                    langTarget: langTarget,
                    langNative: langNative,
                    pos: w.Pos,
                    lemma: lemma,
                    meaning: w.Native,
                    definition: "");
                // SenseIndex is always 0, and both timestamps take the current UTC time.
                outList.Add(new Word
                {
                    WordId = wordId,
                    LangTarget = langTarget,
                    LangNative = langNative,
                    LexemeId = w.LexemeId,
                    SenseIndex = 0,
                    Lemma = lemma,
                    WordForm = w.Target,     // ✅ 原始型
                    Level = w.Level,
                    PartOfSpeech = w.Pos,    // ✅ Normalize 後已是大寫白名單（或 UNKNOWN）
                    Definition = w.Definition,
                    NativeMeaning = w.Native,
                    Example = w.Example,
                    ExampleTranslated = w.ExampleTranslated,
                    IPA = w.IPA,
                    Source = SenseSourceType.Ai,
                    Provider = providerKey,
                    CreatedBy = userId,
                    UpdatedBy = userId,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow,
                });
            }
        }

        return outList;
    }

    public async Task<Word> GenerateWordInfoAsync(
        string lessonUid,
        LessonItem lessonWord,
        string langTarget, string langNative,
        List<string> fields,
        string model,
        CancellationToken ct = default)
    {

        // Wraps the one item in a list and reuses the batch path, lexeme upsert included.
        var result = await GenerateWordsInfoAsync(lessonUid, new List<LessonItem>() { lessonWord }, langTarget, langNative, fields, model);


        // Null when the word was dropped, e.g. because the result gave it no lexeme id.
        return result.FirstOrDefault();
    }
}
