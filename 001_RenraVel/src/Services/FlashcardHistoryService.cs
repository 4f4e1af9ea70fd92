/*
 * Records flashcard study attempts as history rows and serves statistics back through a
 * repository. Both record methods validate each DTO and copy its fields into a new entity with a
 * fresh GUID. They stamp CreatedBy and UpdatedBy from the current user session, not from the DTO.
 * The query and statistics methods forward to the repository unchanged, except QueryAsync, which
 * wraps the returned list in a result.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ReadModels;

namespace RenraVel.Services;

public sealed class FlashcardHistoryService : IFlashcardHistoryService
{
    private readonly IFlashcardHistoryRepository _repo;

    public FlashcardHistoryService(IFlashcardHistoryRepository repo)
    {
        _repo = repo;
    }

    public async Task<string> RecordAsync(FlashcardHistoryCreateDto dto, CancellationToken ct = default)
    {
        // Throws ArgumentException before anything is built or stored. A null dto fails on its
        // first property read with NullReferenceException.
        Validate(dto);

        // The session user fills CreatedBy and UpdatedBy. UserId is copied from the DTO, so the
        // two are set independently.
        var userid = Models.UserSession.Instance.UserId;

        var entity = new FlashcardHistory
        {
            HistoryUid = Guid.NewGuid().ToString(),
            UserId = dto.UserId,
            SourceTable = dto.SourceTable,
            SourceRootId = dto.SourceRootId,
            SourceId = dto.SourceId,
            SessionType = dto.SessionType,
            Score = dto.Score,
            Grade = dto.Grade,
            DurationMs = dto.DurationMs,
            PromptMask = dto.PromptMask,
            AnswerMask = dto.AnswerMask,
            PromptMs = dto.PromptMs,
            AnswerMs = dto.AnswerMs,
            StateBeforeJson = dto.StateBeforeJson,
            StateAfterJson = dto.StateAfterJson,
            CreatedBy = userid,
            UpdatedBy = userid,
        };

        await _repo.AddAsync(entity, ct);

        // Returns the GUID generated above, not any id from the DTO.
        return entity.HistoryUid;
    }

    public async Task RecordBatchAsync(IEnumerable<FlashcardHistoryCreateDto> dtos, CancellationToken ct = default)
    {
        // Read once, so every row in a batch gets the same CreatedBy and UpdatedBy.
        var userid = Models.UserSession.Instance.UserId;

        var list = new List<FlashcardHistory>();

        foreach (var dto in dtos)
        {
            // Validation runs inside the loop and storage after it, so one invalid DTO throws
            // before any row of the batch is added. An empty sequence passes an empty list to
            // AddRangeAsync.
            Validate(dto);

            var entity = new FlashcardHistory
            {
                HistoryUid = Guid.NewGuid().ToString(),
                UserId = dto.UserId,
                SourceTable = dto.SourceTable,
                SourceRootId = dto.SourceRootId,
                SourceId = dto.SourceId,
                SessionType = dto.SessionType,
                Score = dto.Score,
                Grade = dto.Grade,
                DurationMs = dto.DurationMs,
                PromptMask = dto.PromptMask,
                AnswerMask = dto.AnswerMask,
                PromptMs = dto.PromptMs,
                AnswerMs = dto.AnswerMs,
                StateBeforeJson = dto.StateBeforeJson,
                StateAfterJson = dto.StateAfterJson,
                CreatedBy = userid,
                UpdatedBy = userid,
            };

            list.Add(entity);
        }
        await _repo.AddRangeAsync(list, ct);
    }

    public async Task<FlashcardHistoryResult> QueryAsync(FlashcardHistoryQuery query, CancellationToken ct = default)
    {
        var items = await _repo.QueryAsync(query, ct);

        // TotalCount equals the number of items the repository returned: 20 rows give 20.
        return new FlashcardHistoryResult
        {
            Items = items,
            TotalCount = items.Count
        };
    }

    public Task<IReadOnlyList<DailyStatDto>> GetDailyStatsAsync(
        string userId,
        DateTime fromUtc,
        DateTime toUtc,
        string sessionType = null,
        CancellationToken ct = default)
    {
        return _repo.GetDailyStatsAsync(userId, fromUtc, toUtc, sessionType, ct);
    }

    public Task<SummaryDto> GetSummaryAsync(
        string userId,
        DateTime fromUtc,
        DateTime toUtc,
        string sessionType = null,
        CancellationToken ct = default)
    {
        return _repo.GetSummaryAsync(userId, fromUtc, toUtc, sessionType, ct);
    }

    public Task<ItemProgressDto> GetItemProgressAsync(string userId, string learningItemUid, CancellationToken ct = default)
        => _repo.GetItemProgressAsync(userId, learningItemUid, ct);

    // ---- 小工具：最小驗證 ----
    private static void Validate(FlashcardHistoryCreateDto dto)
    {
        // Only these three fields are checked, and an all-whitespace value counts as missing. The
        // exception names the dto parameter, not the field.
        if (string.IsNullOrWhiteSpace(dto.UserId))
            throw new ArgumentException("UserId is required.", nameof(dto));
        if (string.IsNullOrWhiteSpace(dto.SourceRootId))
            throw new ArgumentException("LearningItemUid is required.", nameof(dto));
        if (string.IsNullOrWhiteSpace(dto.SessionType))
            throw new ArgumentException("SessionType is required.", nameof(dto));
    }
}
