/*
 * Keeps the spaced-review state for each user and source item. ApplyReviewAsync loads the user's
 * settings, runs Fsrs45.Review, and applies the grade multiplier and then the setting rules for a
 * minimum gap and rounding. It saves the result with its counters. GetGradePreviewAsync runs the
 * same three steps for every grade without saving, so its labels match what a review at that
 * moment would schedule. The remaining methods pass straight through to the repository.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ReadModels;
using RenraVel.Services.Sync;

namespace RenraVel.Services;

public class SrsStateLocalService : ISrsStateLocalService
{
    private readonly ISrsStateRepository _repo;
    private readonly ISrsSettingRepository _settingRepo;
    private readonly IFlashcardHistoryRepository _histRepo;
    private readonly IUploadSyncService _uploadSync;
    /// <summary>
    /// This instance is shared across calls, and ApplyReviewAsync overwrites its RequestRetention
    /// before each review.
    /// </summary>
    private readonly Fsrs45 _fsrs = new();

    public SrsStateLocalService(
    ISrsStateRepository repo,
    ISrsSettingRepository settingRepo,
    IFlashcardHistoryRepository histRepo,
    IUploadSyncService uploadSync)
    {
        _repo = repo;
        _settingRepo = settingRepo;
        _histRepo = histRepo;
        _uploadSync = uploadSync;
    }



    public async Task EnqueueUploadAsync(string historyUid, string srsKey, CancellationToken ct = default)
    {
        // 直接觸發一次佇列處理
        _uploadSync.TryKickAsync(ct);
    }

    public async Task<Dictionary<FsrsGrade, string>> GetGradePreviewAsync(
    string userId, string sourceTable, string sourceId, DateTime now, CancellationToken ct = default)
    {
        // 取使用者設定
        var (setting, _) = await _settingRepo.GetAsync(userId, ct);
        // A separate instance is used so previews never change the retention on the shared _fsrs.
        var fsrs = new Fsrs45 { RequestRetention = setting.RequestRetention };

        // 取現況
        var st = await _repo.GetAsync(userId, sourceTable, sourceId, ct);

        var result = new Dictionary<FsrsGrade, string>();

        foreach (FsrsGrade g in new[] { FsrsGrade.Again, FsrsGrade.Hard, FsrsGrade.Good, FsrsGrade.Easy })
        {
            var (_, _, nextDueRaw) = fsrs.Review(
                now,
                st?.LastReviewedAt,
                st?.Stability,
                st?.Difficulty,
                g);

            // 套用設定的 SameDayMinMinutes / RoundTo
            var due = ApplySrsSettingDueRules(ApplyGradeMultiplier(now, nextDueRaw, g, setting), now, setting);

            // 把時間差格式化成簡表：<1h → m、<1d → h、<30d → d、否則 mo
            var dt = due - now;
            // For example, 90 minutes becomes 2h and 45 days becomes 2mo, since each unit is
            // rounded up.
            string label = FormatInterval(dt);
            result[g] = label;
        }

        return result;

    }

    public async Task<SrsState> ApplyReviewAsync(
        string userId, string sourceTable, string sourceId,
        FsrsGrade grade, DateTime now, string lexemeKey,
        CancellationToken ct = default)
    {
        var (setting, _) = await _settingRepo.GetAsync(userId, ct);

        _fsrs.RequestRetention = setting.RequestRetention;

        var old = await _repo.GetAsync(userId, sourceTable, sourceId, ct);
        if (old is null)
        {
            // A new state has no stability or difficulty, so Review takes its first-review path.
            old = new SrsState
            {
                SrsUid = Guid.NewGuid().ToString(),
                UserId = userId,
                SourceTable = sourceTable,
                SourceId = sourceId,
                LexemeKey = lexemeKey,
                Reps = 0,
                Lapses = 0
            };
        }

        var st = old;
        // ⭐ LearningItem 影子層：解析 sourceId 以填 Root/Prompt/Answer；其他來源保持原樣
        if (sourceTable == "LearningItem")
        {
            // Only LearningItem ids are split into a root id and masks; other source ids are
            // stored as given.
            var (rootId, promptMask, answerMask) = SrsKey.Parse(sourceId);
            st.SourceRootId = rootId;
            st.PromptMask = promptMask;
            st.AnswerMask = answerMask;

        }

        // FSRS

        var (newS, newD, nextDueRaw) = _fsrs.Review(
            now, st.LastReviewedAt,
            st.Stability, st.Difficulty, grade);
        // The multiplier has to come before the setting rules so that rounding applies to the
        // final, scaled time.
        nextDueRaw = ApplyGradeMultiplier(now, nextDueRaw, grade, setting);

        nextDueRaw = ApplySrsSettingDueRules(nextDueRaw, now, setting);


        st.Stability = newS;
        st.Difficulty = newD;
        st.LastReviewedAt = now;
        st.DueAt = nextDueRaw;
        st.Reps += 1;
        if (grade == FsrsGrade.Again) st.Lapses += 1;
        st.LastGrade = grade;
        // The FSRS state kind (a required column): due again within a day is still learning.
        st.FsrsState = nextDueRaw - now < TimeSpan.FromDays(1) ? "Learning" : "Review";
        st.UpdatedAt = now;
        // Cleared after every local change.
        st.SyncedAt = null;

        // 不在 Service 裡建 History；交給 EnqueueUpload 的上游扳機 FlashcardSrsService來建，因為當user 快速點擊測驗，會有crossThread問題，這邊避免重複建立

        var up = await _repo.UpsertAsync(st, ct);

        return up;
    }

    public async Task<List<string>> GetDueSourceIdsAsync(string userId, string sourceTable,
    DateTime nowUtc, CancellationToken ct = default)
    => await _repo.GetDueSourceIdsAsync(userId, sourceTable, nowUtc, ct);

    public Task<List<SrsState>> GetByRootIdAsync(string userId, string sourceRootId, CancellationToken ct = default)
    => _repo.GetByRootIdAsync(userId, "LearningItem", sourceRootId, ct);

    public Task<List<SrsPromptGradeDto>> GetPromptGradesByRootIdsAsync(
        string userId,
        IEnumerable<string> sourceRootIds,
        CancellationToken ct = default)
        => _repo.GetPromptGradesByRootIdsAsync(userId, "LearningItem", sourceRootIds, ct);




    public async Task<SrsState?> GetAsync(string userId, string sourceTable, string sourceId, CancellationToken ct = default)
    => await _repo.GetAsync(userId, sourceTable, sourceId, ct);


    public async Task<Dictionary<string, FsrsGrade>> GetGradesAsync(string userId, string sourceTable,
        IEnumerable<string> termKeys, CancellationToken ct)
    {
        var grades = await _repo.GetGradesAsync(userId, sourceTable, termKeys, ct);

        return grades;
    }
    private static DateTime ApplySrsSettingDueRules(
    DateTime nextDueRaw,
    DateTime now,
    SrsSetting setting)
    {
        var due = nextDueRaw;

        // Same-day 最低間隔
        var minOffset = TimeSpan.FromMinutes(Math.Max(1, setting.SameDayMinMinutes));
        // The minimum is never below one minute, even if SameDayMinMinutes is zero or negative.
        if (due <= now + minOffset)
            due = now + minOffset;

        // Day/Hour 取整
        due = setting.RoundTo switch
        {
            "Hour" => new DateTime(due.Year, due.Month, due.Day, due.Hour, 0, 0, DateTimeKind.Utc).AddHours(1),
            "Day" => new DateTime(due.Year, due.Month, due.Day, 0, 0, 0, DateTimeKind.Utc).AddDays(1),
            _ => due
        };

        return due;
    }



    private static string FormatInterval(TimeSpan span)
    {
        if (span.TotalMinutes < 60) return $"{Math.Ceiling(span.TotalMinutes)}m";
        if (span.TotalHours < 24) return $"{Math.Ceiling(span.TotalHours)}h";
        if (span.TotalDays < 30) return $"{Math.Ceiling(span.TotalDays)}d";
        return $"{Math.Ceiling(span.TotalDays / 30)}mo";
    }
    private static DateTime ApplyGradeMultiplier(
    DateTime now,
    DateTime nextDue,
    FsrsGrade grade,
    SrsSetting setting)
    {
        // FSRS 給的「raw 間隔」
        var baseInterval = nextDue - now;

        // 依評分套用固定倍率
        double multiplier = grade switch
        {
            FsrsGrade.Again => 0.05,
            FsrsGrade.Hard => 0.5,
            FsrsGrade.Good => 0.8,
            FsrsGrade.Easy => 1.0,
            _ => 1.0
        };


        // For example, a raw interval of 10 days graded Good becomes 8 days, and 1 day graded
        // Again becomes 72 minutes.
        var interval = TimeSpan.FromTicks((long)(baseInterval.Ticks * multiplier));

        // 至少 SameDayMinMinutes，避免顯示 0
        var minSpan = TimeSpan.FromMinutes(setting.SameDayMinMinutes);
        if (interval < minSpan)
            interval = minSpan;

        return now + interval;
    }




}
