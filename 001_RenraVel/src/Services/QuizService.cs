/*
 * Builds quiz sessions and passes quiz reads and attempt records through to the quiz repository.
 * Each create method first creates the session row and then fills it. Grammar sessions hand their
 * groups to the question service for publishing. Vocabulary sessions choose items by
 * spaced-repetition state, generate questions for them and upsert each question with its options
 * under the session's uid. The remaining methods forward their arguments to the repository
 * unchanged.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.Services;
using RenraVel.Models;
using RenraVel.Services;
namespace RenraVel.Services;

/// <summary>
/// 實現測驗服務層接口
/// 處理業務邏輯
/// </summary>
public class QuizService : IQuizService
{
    private readonly IQuizRepository _repo;
    private readonly IQuizQuestionService _questionService;
    private readonly ISrsStateRepository _srsRepo;

    public QuizService(IQuizRepository repo, IQuizQuestionService questionService, ISrsStateRepository srsRepo)
    {
        _repo = repo;
        _questionService = questionService;
        _srsRepo = srsRepo;
    }

    public Task<QuizSession> CreateSessionFromGrammarAsync(
        string userId,
        IEnumerable<Zalrator.Contracts.Shared.GrammarGroup> groups,
        string sourceType, IEnumerable<string> sourceIds,
        string? title = null,
        CancellationToken ct = default) {
        // This overload has no lesson id and forwards with the lessonUid "unknown".
        return CreateSessionFromGrammarAsync(userId, "unknown", groups, sourceType, sourceIds, title, ct);
    }
    public async Task<QuizSession> CreateSessionFromGrammarAsync(
        string userId, string lessonUid,
        IEnumerable<Zalrator.Contracts.Shared.GrammarGroup> groups,
        string sourceType, IEnumerable<string> sourceIds,
        string? title = null,
        CancellationToken ct = default) {
        // The session has to exist before questions are published, because publishing needs its
        // SessionUid.
        var session = await _repo.CreateSessionAsync(userId, sourceType, sourceIds, title, ct);
        // 生成測驗問題
        await _questionService.PublishGrammarTestsAsync(groups, lessonUid,  session.SessionUid, ct);

        return session;
    }

    public async Task<QuizSession> CreateSessionFromVocabAsync(
        string userId,
        IEnumerable<LearningItem> items,
        string langNative,
        string sourceType,
        IEnumerable<string> sourceIds,
        string? title = null,
        CancellationToken ct = default)
    {
        // 1) 建立 Session
        var session = await _repo.CreateSessionAsync(userId, sourceType, sourceIds, title, ct);

        // 2) 內部計算哪些 item 要出題（AND 條件）
        var itemUids = items.Select(i => i.LearningItemUid).Distinct().ToList();
        // The repository uses this UTC instant to decide which learning items are due.
        var now = DateTime.UtcNow;

        // 2.1) 拿到這坨 item 中「目前到期」的項目
        //      使用 ISrsStateRepository.GetDueSourceIdsAsync(...) -> 回傳這些 SourceId 中到期者
        var dueAll = await _srsRepo.GetDueSourceIdsAsync(userId, "LearningItem", now, ct);
        // The due ids cover all of the user's learning items, not only this batch. The ordinal set
        // lets the next line keep just the batch members, in the batch's own order.
        var dueSet = new HashSet<string>(dueAll, StringComparer.Ordinal);
        var dueLi = itemUids.Where(id => dueSet.Contains(id)).ToList();

        // 2.2) 未學到的依「來源順序」抽前 10 個（且不重複已到期者）
        var srsMap = await _srsRepo.GetMapAsync(userId, "LearningItem", items, ct);
        // New items are those with no SRS entry and not already due, taken in source order and
        // capped at 10; due items have no cap. For example, 30 items with 4 due and 12 unseen give
        // 4 + 10 = 14 ids, due ones first.
        var newLi = itemUids.Where(id => !srsMap.ContainsKey(id) && !dueSet.Contains(id))
                            .Take(10)
                            .ToList();

        // 2.3) 合併：已到期優先 → 新學
        var finalIds = dueLi.Concat(newLi).ToList();
        // When nothing is due and nothing is new, the session is still returned, with no
        // questions.
        if (finalIds.Count == 0) {
            return session;
        }

        // 3) 依 finalIds 生成題目（包含選項）
        var questions = await _questionService.GenerateAsync(finalIds, items, langNative, ct);

        // 4) 寫入題目 & 選項
        foreach (var q in questions) {
            q.SessionUid = session.SessionUid;
            // 讓 VocabAuto 題目在同 session 內也不會彼此衝突
            if (q.Origin == "VocabAuto") {
                // For example, item "abc" in session "s1" gets the OriginId "abc@s1", so the same
                // item gets a different OriginId in every session.
                q.OriginId = q.SourceId + "@" + session.SessionUid;
            }
            // Questions are upserted one at a time, in generation order, each together with its
            // own options.
            await _repo.UpsertQuestionAsync(q, q.Options, ct);
        }

        return session;
    }

    public Task<List<QuizQuestion>> GetSessionQuestionsAsync(string sessionUid, CancellationToken ct = default)
        => _repo.GetSessionQuestionsAsync(sessionUid, ct);

    public async Task<QuizAttempt> RecordAttemptAsync(
       string questionUid, int selectedIndex, bool isCorrect, int grade, int elapsedMs,
       CancellationToken ct = default) {
        // The caller supplies isCorrect and grade; this method stores them and computes neither.
        return await _repo.AddAttemptAsync(
            questionUid, selectedIndex, isCorrect, grade, elapsedMs, ct);
    }

    public async Task<QuizSession> CreateSessionFromBankAsync(string userId, string lessonUid, string title = null, CancellationToken ct = default)
    {
        // Building a session from the question bank is done entirely by the repository.
        return await _repo.CreateSessionFromBankAsync(userId, lessonUid, title, ct);
    }

    /// <summary>
    /// 取得指定題目列表內容
    /// </summary>
    /// <param name="questionUids">題目 Uid 清單</param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<List<(string QuestionUid, string StemHtml, string ExplanationHtml, string Difficulty, string Direction)>> GetQuestionsAsync(
        IEnumerable<string> questionUids, CancellationToken ct = default)
    {
        return await _repo.GetQuestionsAsync(questionUids, ct);
    }

    /// <summary>
    /// 取得指定選項列表
    /// </summary>
    /// <param name="optionUids"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<List<(string OptionUid, string QuestionUid, string ContentHtml)>> GetOptionsAsync(
        IEnumerable<string> optionUids, CancellationToken ct = default)
    {
        return await _repo.GetOptionsAsync(optionUids, ct);
    }
}
