/*
 * Builds a grammar review quiz session for a learning book. It resolves the book's lessons and
 * their grammar groups, then loads session-free grammar questions sourced from those groups. It
 * picks questions whose group is due in SRS, plus questions from groups that have no SRS state.
 * The chosen questions and their options are copied into a newly created session, whose id is
 * returned; null means some stage found nothing.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services;

public class GrammarBookReviewService:IGrammarBookReviewService
{
    private LocalDbContext _db;
    private IQuizRepository _repo;
    private ISrsStateRepository _srsRepo;
    private ILearningItemLocalService _learningItemService;
    private IGrammarService _grammarService;

    public GrammarBookReviewService(LocalDbContext db, IQuizRepository repo, ISrsStateRepository srsRepo, ILearningItemLocalService learningItemService, IGrammarService grammarService)
    {
        _db = db;
        _repo = repo;
        _srsRepo = srsRepo;
        _learningItemService = learningItemService;
        _grammarService = grammarService;
    }

    /// <summary>
    /// maxDue and maxUnseenGroups cap numbers of questions, not groups, because Take is applied to
    /// the question lists in the order the query returned them.
    /// </summary>
    public async Task<string?> BuildForBookAsync(string userId, string learningBookUid, int maxDue, int maxUnseenGroups, CancellationToken ct = default)
    {
        var now = DateTime.UtcNow;

        // 1) 書 → 課
        var lessonUids = await _learningItemService.GetLessonUidsByLearningBookAsync(learningBookUid, ct);
        if (lessonUids.Count == 0) return null;

        // 2) 課 → 文法組
        var lessonGroupIds = await _grammarService.GetGroupIdsByLessonsAsync(lessonUids, ct);
        if (lessonGroupIds.Count == 0) return null;

        // 3) 來源：QuizQuestions（輕啟動題，且 SourceId 屬於本書課內的組）
        var bank = await _db.QuizQuestions.AsNoTracking()
            .Where(q => q.SessionUid == null      // 輕啟動題
                     && q.Type == "Grammar"
                     && q.SourceTable == "GrammarGroup"
                     && q.SourceId != null
                     && lessonGroupIds.Contains(q.SourceId!))
            .Include(q => q.Options.OrderBy(o => o.Index))
            .ToListAsync(ct);
        if (bank.Count == 0) return null;

        // 4) SRS 狀態
        var srsMap = await _srsRepo.GetMapBySourceIdsAsync(userId, "GrammarGroup", lessonGroupIds, ct);

        // A group is due when its state has a DueAt at or before now. Groups whose state has no
        // due date, or a later one, are left out entirely.
        var dueGroupIds = srsMap.Values
            .Where(s => s.DueAt is not null && s.DueAt <= now)
            .Select(s => s.SourceId)
            .ToHashSet(StringComparer.Ordinal);

        // Unseen groups are the lesson groups with no entry in srsMap.
        var unseenGroupIds = lessonGroupIds.Where(id => !srsMap.ContainsKey(id)).ToList();

        var dueQs = bank.Where(q => q.SourceId is not null && dueGroupIds.Contains(q.SourceId!))
                        .Take(maxDue)
                        .ToList();

        var unseenQs = bank.Where(q => q.SourceId is not null && unseenGroupIds.Contains(q.SourceId!))
                           .Take(maxUnseenGroups)
                           .ToList();

        // The session is created only after at least one question is known to be selected.
        if (dueQs.Count == 0 && unseenQs.Count == 0) return null;

        // 5) 開一個本地 QuizSession
        var session = await _repo.CreateSessionAsync(
            userId,
            sourceType: "LearningBook",
            sourceIds: new[] { learningBookUid },
            title: "Grammar Review",
            ct: ct
        );

        // 6) 把題目「複製」進這個 Session（避免改動原題庫的 SessionUid）
        foreach (var q in dueQs.Concat(unseenQs))
        {
            // New GUIDs for the question and for each option leave the bank rows untouched, and
            // the copy carries the new session's id.
            var clone = new QuizQuestion
            {
                QuestionUid = Guid.NewGuid().ToString(),
                SessionUid = session.SessionUid,     // ★ 掛到本次 session
                Type = q.Type,
                SourceTable = q.SourceTable,
                SourceId = q.SourceId,
                Origin = q.Origin,
                OriginId = q.OriginId,
                StemHtml = q.StemHtml,
                CorrectIndex = q.CorrectIndex,
                ExplanationHtml = q.ExplanationHtml,
                Difficulty = q.Difficulty,
                TagsJson = q.TagsJson,
                SentenceItemUid = q.SentenceItemUid,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            var opts = q.Options.Select(o => new QuizOption
            {
                OptionUid = Guid.NewGuid().ToString(),
                QuestionUid = clone.QuestionUid,
                Index = o.Index,
                ContentHtml = o.ContentHtml,
                AudioPath = o.AudioPath,
                ImagePath = o.ImagePath,
                IsCorrect = o.IsCorrect
            }).ToList();

            // Each question is upserted together with its options in its own call.
            await _repo.UpsertQuestionAsync(clone, opts, ct);
        }

        // 7) 回傳 SessionUid
        return session.SessionUid;
    }
}
