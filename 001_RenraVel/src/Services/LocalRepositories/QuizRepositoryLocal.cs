/*
 * Stores quiz sessions, questions, options and attempts through an EF Core context, and builds
 * sessions by copying bank questions (rows whose SessionUid is null) into a new session. Bank
 * questions are picked either by a lesson tag matched inside TagsJson, or by grammar group IDs
 * from the grammar service combined with the user's SRS state. Each copy gets fresh UIDs and an
 * OriginId of the bank OriginId plus "@" plus the session UID. GetUserAnsweredOriginIdsAsync
 * strips that suffix again, so attempts on copies map back to their bank question. The two batch
 * readers fetch question and option text by UID in chunks.
 */
using System.Text.Json;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using RenraVel.Services;

namespace RenraVel.Services.LocalRepositories;

public class QuizRepositoryLocal : IQuizRepository
{
    private Zalrator.Data.LocalDbContext _db;
    /// <summary>
    /// Used only by BuildForBookAsync, to turn lesson UIDs into grammar group IDs; _srsRepo
    /// supplies the user's SRS rows for those groups in the same method.
    /// </summary>
    private IGrammarService _grammarService;
    private ISrsStateRepository _srsRepo;

    public QuizRepositoryLocal(Zalrator.Data.LocalDbContext db, IGrammarService grammarService, ISrsStateRepository srsRepo)
    {
        _db = db;
        _grammarService = grammarService;
        _srsRepo = srsRepo;
    }

    /// <summary>
    /// Saves the session at once, so its SessionUid exists before any questions point at it. A null
    /// sourceIds stays null rather than becoming "[]".
    /// </summary>
    public async Task<QuizSession> CreateSessionAsync(string userId, string sourceType, IEnumerable<string>? sourceIds, string? title, CancellationToken ct = default)
    {
        var s = new QuizSession
        {
            SessionUid = Guid.NewGuid().ToString(),
            UserId = userId,
            SourceType = sourceType,
            SourceIdsJson = sourceIds is null ? null : JsonSerializer.Serialize(sourceIds),
            Title = title,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
        _db.QuizSessions.Add(s);
        await _db.SaveChangesAsync(ct);
        return s;
    }

    /// <summary>
    /// Matches on (Origin, OriginId), not on QuestionUid. On update, every copied field changes
    /// except QuestionUid, Origin, OriginId and CreatedAt, and the option set is replaced whole
    /// rather than merged.
    /// </summary>
    public async Task<QuizQuestion> UpsertQuestionAsync(QuizQuestion q, IEnumerable<QuizOption> options, CancellationToken ct = default)
    {
        // Options are loaded with the question so that RemoveRange below can delete the old ones.
        var existing = await _db.QuizQuestions.Include(x => x.Options)
            .FirstOrDefaultAsync(x => x.Origin == q.Origin && x.OriginId == q.OriginId, ct);
        if (existing is null)
        {
            // A caller-supplied QuestionUid is kept when it is not blank; only a missing one is
            // generated.
            q.QuestionUid = string.IsNullOrWhiteSpace(q.QuestionUid) ? Guid.NewGuid().ToString() : q.QuestionUid;
            foreach (var o in options)
            {
                o.OptionUid = string.IsNullOrWhiteSpace(o.OptionUid) ? Guid.NewGuid().ToString() : o.OptionUid;
                o.QuestionUid = q.QuestionUid;
            }
            q.Options = options.ToList();
            _db.QuizQuestions.Add(q);
        }
        else
        {
            existing.SessionUid = q.SessionUid;
            existing.Type = q.Type;
            existing.SourceTable = q.SourceTable;
            existing.SourceId = q.SourceId;
            existing.StemHtml = q.StemHtml;
            existing.CorrectIndex = q.CorrectIndex;
            existing.ExplanationHtml = q.ExplanationHtml;
            existing.Difficulty = q.Difficulty;
            existing.TagsJson = q.TagsJson;
            existing.SentenceItemUid = q.SentenceItemUid;
            existing.UpdatedAt = DateTime.UtcNow;
            // The old options are removed and the new ones added in the same SaveChangesAsync
            // call.
            _db.QuizOptions.RemoveRange(existing.Options);
            foreach (var o in options)
            {
                o.OptionUid = string.IsNullOrWhiteSpace(o.OptionUid) ? Guid.NewGuid().ToString() : o.OptionUid;
                // New options are re-pointed at the stored row's QuestionUid. If q carried a
                // different UID, as the clones in BuildForBookAsync do, their options still land
                // on the existing question.
                o.QuestionUid = existing.QuestionUid;
                _db.QuizOptions.Add(o);
            }
        }
        await _db.SaveChangesAsync(ct);
        // Returns the tracked stored row when one matched, so its QuestionUid may differ from q's.
        return existing ?? q;
    }

    /// <summary>
    /// Read-only list of a session's questions, in CreatedAt order, with each question's options
    /// sorted by Index.
    /// </summary>
    public Task<List<QuizQuestion>> GetSessionQuestionsAsync(string sessionUid, CancellationToken ct = default)
        => _db.QuizQuestions.AsNoTracking()
            .Where(q => q.SessionUid == sessionUid)
            .OrderBy(q => q.CreatedAt)
            .Include(q => q.Options.OrderBy(o => o.Index))
            .ToListAsync(ct);

    /// <summary>
    /// isCorrect and grade are stored as supplied; nothing here compares selectedIndex with the
    /// question's CorrectIndex.
    /// </summary>
    public async Task<QuizAttempt> AddAttemptAsync(string questionUid, int selectedIndex, bool isCorrect, int grade, int elapsedMs, CancellationToken ct = default)
    {
        var a = new QuizAttempt
        {
            AttemptUid = Guid.NewGuid().ToString(),
            QuestionUid = questionUid,
            SelectedIndex = selectedIndex,
            IsCorrect = isCorrect,
            Grade = grade,
            ElapsedMs = elapsedMs,
            CreatedAt = DateTime.UtcNow
        };
        _db.QuizAttempts.Add(a);
        await _db.SaveChangesAsync(ct);
        return a;
    }

    /// <summary>
    /// The session is saved before the bank is searched, so an empty session is still created and
    /// returned when no unanswered questions remain. The LIKE pattern needs the literal text
    /// "lesson":"&lt;uid&gt;" with no spaces inside TagsJson.
    /// </summary>
    public async Task<QuizSession> CreateSessionFromBankAsync(string userId, string lessonUid, string? title = null, CancellationToken ct = default)
    {
        // Create the session shell
        var session = await CreateSessionAsync(userId, "ThisLesson", new[] { lessonUid }, title ?? "本課文法測驗", ct);

        // Find all un-answered bank questions for this lesson
        var bankQuestions = await _db.QuizQuestions
            .AsNoTracking()
            .Where(q => q.SessionUid == null && q.Type == "Grammar" && q.TagsJson != null &&
                        EF.Functions.Like(q.TagsJson, $"%\"lesson\":\"{lessonUid}\"%"))
            .Include(q => q.Options)
            .ToListAsync(ct);

        // Exclude ones already answered by this user
        var answeredOriginIds = await GetUserAnsweredOriginIdsAsync(userId, ct);
        // Drops every bank question whose OriginId this user has an attempt for, in any session.
        // Clones carry "OriginId@SessionUid"; that suffix is removed before matching, so an
        // attempt on a clone excludes its bank question.
        bankQuestions = bankQuestions.Where(q => !answeredOriginIds.Contains(q.OriginId)).ToList();

        // Clone them into the session with dedup key: "OriginId@SessionUid"
        foreach (var bq in bankQuestions)
        {
            // Clones get a SessionUid, so the SessionUid == null filters never pick them up as
            // bank questions. Origin is fixed to "GrammarInst" whatever the bank row's Origin was.
            var clone = new QuizQuestion
            {
                QuestionUid = Guid.NewGuid().ToString(),
                SessionUid = session.SessionUid,
                Type = bq.Type,
                SourceTable = bq.SourceTable,
                SourceId = bq.SourceId,
                Origin = "GrammarInst",
                OriginId = bq.OriginId + "@" + session.SessionUid,
                StemHtml = bq.StemHtml,
                CorrectIndex = bq.CorrectIndex,
                ExplanationHtml = bq.ExplanationHtml,
                Difficulty = bq.Difficulty,
                TagsJson = bq.TagsJson,
                SentenceItemUid = bq.SentenceItemUid,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Options = bq.Options.Select(o => new QuizOption
                {
                    OptionUid = Guid.NewGuid().ToString(),
                    Index = o.Index,
                    ContentHtml = o.ContentHtml,
                    AudioPath = o.AudioPath,
                    ImagePath = o.ImagePath,
                    IsCorrect = o.IsCorrect
                }).ToList()
            };
            // Added directly rather than through UpsertQuestionAsync; the new session UID in
            // OriginId keeps clones distinct from earlier copies.
            _db.QuizQuestions.Add(clone);
        }

        // One save covers all clones, so they are written together or not at all.
        await _db.SaveChangesAsync(ct);
        return session;
    }

    /// <summary>
    /// Reads only attempts on questions whose session belongs to userId. For example, OriginId
    /// "abc@S1" in session "S1" yields "abc", while an OriginId without that suffix is kept as it
    /// is. The hash set merges duplicates that remain after stripping.
    /// </summary>
    private async Task<HashSet<string>> GetUserAnsweredOriginIdsAsync(string userId, CancellationToken ct)
    {
        var rows = await _db.QuizAttempts
            .Where(a => a.Question.Session.UserId == userId)
            .Select(a => new { a.Question.OriginId, a.Question.SessionUid })
            .Distinct()
            .ToListAsync(ct);
        return rows.Select(r => r.OriginId != null && r.SessionUid != null
                                && r.OriginId.EndsWith("@" + r.SessionUid, StringComparison.Ordinal)
                ? r.OriginId.Substring(0, r.OriginId.Length - r.SessionUid.Length - 1)
                : r.OriginId)
            .ToHashSet();
    }

    /// <summary>
    /// Uses the same bank filter as CreateSessionFromBankAsync but does not exclude questions the
    /// user has already answered.
    /// </summary>
    public Task<List<QuizQuestion>> GetBankGrammarQuestionsForLessonAsync(string lessonUid, CancellationToken ct = default)
        => _db.QuizQuestions.AsNoTracking()
            .Where(q => q.SessionUid == null
                     && q.Type == "Grammar"
                     && q.TagsJson != null
                     && EF.Functions.Like(q.TagsJson, $"%\"lesson\":\"{lessonUid}\"%"))
            .Include(q => q.Options)
            .ToListAsync(ct);

    /// <summary>
    /// targetSessionUid is used as given; no session is created or checked here. Clones are built
    /// the same way as in CreateSessionFromBankAsync, and they are saved in one call.
    /// </summary>
    public async Task CopyQuestionsToSessionAsync(IEnumerable<QuizQuestion> bankQuestions, string targetSessionUid, CancellationToken ct = default)
    {
        foreach (var bq in bankQuestions)
        {
            var clone = new QuizQuestion
            {
                QuestionUid = Guid.NewGuid().ToString(),
                SessionUid = targetSessionUid,
                Type = bq.Type,
                SourceTable = bq.SourceTable,
                SourceId = bq.SourceId,
                Origin = "GrammarInst",
                OriginId = bq.OriginId + "@" + targetSessionUid,
                StemHtml = bq.StemHtml,
                CorrectIndex = bq.CorrectIndex,
                ExplanationHtml = bq.ExplanationHtml,
                Difficulty = bq.Difficulty,
                TagsJson = bq.TagsJson,
                SentenceItemUid = bq.SentenceItemUid,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                Options = bq.Options.Select(o => new QuizOption
                {
                    OptionUid = Guid.NewGuid().ToString(),
                    Index = o.Index,
                    ContentHtml = o.ContentHtml,
                    AudioPath = o.AudioPath,
                    ImagePath = o.ImagePath,
                    IsCorrect = o.IsCorrect
                }).ToList()
            };
            _db.QuizQuestions.Add(clone);
        }
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Returns null, with nothing written, when there are no lessons, no groups, no bank questions,
    /// or nothing due or unseen. Otherwise it returns the UID of a new "Grammar Review" session.
    /// </summary>
    public async Task<string?> BuildForBookAsync(
        string userId,
        string learningBookUid,
        List<string> lessonUids,
        int maxDue = 999,
        int maxUnseenGroups = 10,
        CancellationToken ct = default)
    {
        // Captured once, so every due check compares against the same instant.
        var now = DateTime.UtcNow;

        if (lessonUids.Count == 0) return null;

        var lessonGroupIds = await _grammarService.GetGroupIdsByLessonsAsync(lessonUids, ct);
        if (lessonGroupIds.Count == 0) return null;

        // Get bank questions for these lessons (only grammar type, with null SessionUid = bank)
        var bank = await _db.QuizQuestions.AsNoTracking()
            .Where(q => q.SessionUid == null && q.Type == "Grammar"
                     && q.SourceTable == "GrammarGroup" && q.SourceId != null
                     && lessonGroupIds.Contains(q.SourceId))
            .Include(q => q.Options.OrderBy(o => o.Index))
            .ToListAsync(ct);

        if (bank.Count == 0) return null;

        // Build SRS map for these group IDs
        var srsMap = await _srsRepo.GetMapBySourceIdsAsync(userId, "GrammarGroup", lessonGroupIds, ct);

        // Due means the SRS row has a DueAt at or before now. Rows with no DueAt count as neither
        // due nor unseen.
        var dueGroupIds = srsMap.Values
            .Where(s => s.DueAt.HasValue && s.DueAt.Value <= now)
            .Select(s => s.SourceId)
            .ToHashSet(StringComparer.Ordinal);

        // Unseen means the group has no SRS entry for this user at all.
        var unseenGroupIds = lessonGroupIds.Where(id => !srsMap.ContainsKey(id)).ToList();

        // Both caps count questions, not groups. With maxUnseenGroups 10 and three questions per
        // group, ten questions are taken from four groups (3+3+3+1).
        var dueQs = bank.Where(q => q.SourceId != null && dueGroupIds.Contains(q.SourceId)).Take(maxDue).ToList();
        var unseenQs = bank.Where(q => q.SourceId != null && unseenGroupIds.Contains(q.SourceId)).Take(maxUnseenGroups).ToList();

        if (dueQs.Count == 0 && unseenQs.Count == 0) return null;

        // The session is created only after the selection is known to be non-empty.
        var session = await CreateSessionAsync(userId, "LearningBook", new[] { learningBookUid }, "Grammar Review", ct);
        foreach (var bq in dueQs.Concat(unseenQs))
        {
            // Unlike the other copy paths, this one keeps the bank row's Origin.
            var clone = new QuizQuestion
            {
                QuestionUid = Guid.NewGuid().ToString(),
                SessionUid = session.SessionUid,
                Type = bq.Type,
                SourceTable = bq.SourceTable,
                SourceId = bq.SourceId,
                Origin = bq.Origin,
                OriginId = bq.OriginId + "@" + session.SessionUid,
                StemHtml = bq.StemHtml,
                CorrectIndex = bq.CorrectIndex,
                ExplanationHtml = bq.ExplanationHtml,
                Difficulty = bq.Difficulty,
                TagsJson = bq.TagsJson,
                SentenceItemUid = bq.SentenceItemUid,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            // Options are tied to the clone's QuestionUid; UpsertQuestionAsync re-points them if
            // an existing row matches.
            var clonedOptions = bq.Options.Select(o => new QuizOption { OptionUid = Guid.NewGuid().ToString(), QuestionUid = clone.QuestionUid, Index = o.Index, ContentHtml = o.ContentHtml, AudioPath = o.AudioPath, ImagePath = o.ImagePath, IsCorrect = o.IsCorrect }).ToList();
            // Each clone is saved by its own SaveChangesAsync. The lookup key includes the new
            // session UID, so these calls normally insert.
            await UpsertQuestionAsync(clone, clonedOptions, ct);
        }
        return session.SessionUid;
    }

    /// <summary>
    /// Input UIDs are deduplicated with ordinal comparison. Results follow chunk and row order, not
    /// input order, and UIDs that are not found are left out.
    /// </summary>
    public async Task<List<(string QuestionUid, string StemHtml, string ExplanationHtml, string Difficulty, string Direction)>> GetQuestionsAsync(IEnumerable<string> questionUids, CancellationToken ct)
    {
        var uids = questionUids.ToHashSet(StringComparer.Ordinal);
        var result = new List<(string, string, string, string, string)>();

        // Batch in chunks of 500 to avoid SQLite parameter limit
        foreach (var chunk in uids.Chunk(500))
        {
            var chunkSet = chunk.ToHashSet(StringComparer.Ordinal);
            var rows = await _db.QuizQuestions.AsNoTracking()
                .Where(q => chunkSet.Contains(q.QuestionUid))
                .Select(q => new
                {
                    q.QuestionUid,
                    q.StemHtml,
                    q.ExplanationHtml,
                    q.Difficulty,
                    q.OriginId
                })
                .ToListAsync(ct);

            // Null text columns are returned as empty strings. Direction is read from the
            // "|dir:" suffix of OriginId and is null when there is none.
            result.AddRange(rows.Select(r => (
                r.QuestionUid,
                r.StemHtml ?? "",
                r.ExplanationHtml ?? "",
                r.Difficulty ?? "",
                DirectionOf(r.OriginId)
            )));
        }

        return result;
    }

    /// <summary>
    /// Same chunked pattern as GetQuestionsAsync, with a null ContentHtml returned as "".
    /// </summary>
    public async Task<List<(string OptionUid, string QuestionUid, string ContentHtml)>> GetOptionsAsync(IEnumerable<string> optionUids, CancellationToken ct)
    {
        var uids = optionUids.ToHashSet(StringComparer.Ordinal);
        var result = new List<(string, string, string)>();

        foreach (var chunk in uids.Chunk(500))
        {
            var chunkSet = chunk.ToHashSet(StringComparer.Ordinal);
            var rows = await _db.QuizOptions.AsNoTracking()
                .Where(o => chunkSet.Contains(o.OptionUid))
                .Select(o => new { o.OptionUid, o.QuestionUid, o.ContentHtml })
                .ToListAsync(ct);

            result.AddRange(rows.Select(r => (r.OptionUid, r.QuestionUid, r.ContentHtml ?? "")));
        }

        return result;
    }

    /// <summary>
    /// The direction ("T2N" or "N2T") that generated questions carry at the end of OriginId, as in
    /// "{learningItemUid}|dir:T2N".
    /// </summary>
    private static string? DirectionOf(string? originId)
    {
        const string tag = "|dir:";
        // LastIndexOf means the last "|dir:" wins; a null originId gives -1 and so null.
        var i = originId?.LastIndexOf(tag, StringComparison.Ordinal) ?? -1;
        // For "item1|dir:T2N", i is 5, and the substring from 10 is "T2N".
        return i < 0 ? null : originId!.Substring(i + tag.Length);
    }
}
