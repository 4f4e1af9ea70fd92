/*
 * Pushes pending local review data to the remote review API in three stages, one after another:
 * flashcard history, then SRS states, then saved senses. Each stage loads a batch of up to 100
 * pending rows. Rows are marked synced only from the server's acknowledgement, so anything the
 * server does not acknowledge stays pending for a later run. A 60-second cooldown, counted from
 * the start of the previous run, throttles runs, and an interlocked flag stops two runs from
 * overlapping.
 */
using System.Text.Json;
using RenraVel.Services.Remote;
using Zalrator.Contracts.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.Sync;

public class UploadSyncService : IUploadSyncService
{
    private static readonly TimeSpan Cooldown = TimeSpan.FromSeconds(60);

    private readonly ICloudReviewApi _remote;
    private readonly IFlashcardHistoryRepository _historyRepo;
    private readonly ISrsStateRepository _srsRepo;
    private readonly ISavedSenseLocalRepository _senseRepo;
    private readonly ILessonItemRepository _itemRepo;
    
    /// <summary>
    /// Holds 1 while a run is in progress and 0 otherwise. It is changed only through
    /// Interlocked.Exchange.
    /// </summary>
    private int _busy;
    /// <summary>
    /// MinValue lets the very first call pass the cooldown check.
    /// </summary>
    private DateTime _lastRunUtc = DateTime.MinValue;

    public UploadSyncService(
        ICloudReviewApi remote,
        IFlashcardHistoryRepository historyRepo,
        ISrsStateRepository srsRepo,
        ISavedSenseLocalRepository senseRepo,
        ILessonItemRepository itemRepo)
    {
        _historyRepo = historyRepo;
        _srsRepo = srsRepo;
        _remote = remote;
        _senseRepo = senseRepo;
        _itemRepo = itemRepo;
    }
    public async Task TryKickAsync(CancellationToken ct = default)
    {
        // The cooldown is checked before the busy flag. A call made 30 seconds after the last run
        // started returns at once, even if that run has already finished.
        if ((DateTime.UtcNow - _lastRunUtc) < Cooldown)
            return;
        if (Interlocked.Exchange(ref _busy, 1) == 1)
            return;

        try
        {
            // The timestamp is taken at the start, so the 60 seconds count from when a run began,
            // not when it ended.
            _lastRunUtc = DateTime.UtcNow;

            // 1) History upsert (batch)
            List<FlashcardHistory> pendingH = await _historyRepo.LoadPendingBatchAsync(100, ct);
            if (pendingH.Count > 0)
            {
                List<FlashcardHistoryUpsertDto> req = pendingH
                    .Select(h => h.ToDto()) // 너희 DTO 매핑 사용
                    .ToList();
                UpsertBatchResultDto? ack = await _remote.UpsertHistoriesAsync(req, ct);
                // A null acknowledgement leaves the whole batch pending. Only the keys the server
                // returns are marked synced, using the server's SyncedAt.
                if (ack is not null)
                    await _historyRepo.MarkSyncedAsync(ack.Keys, ack.SyncedAt, ct);
            }

            // 2) SRS upsert (batch)
            List<SrsState> pendingS = await _srsRepo.LoadPendingBatchAsync(100, ct);
            if (pendingS.Count > 0)
            {
                // Pending rows that share the same user, source table and source id collapse to
                // the one with the newest UpdatedAt. For example, rows stamped 10:00 and 10:05
                // send only the 10:05 state.
                List<SrsState> latest = pendingS
                    .GroupBy(s => (s.UserId, s.SourceTable, s.SourceId))
                    .Select(g => g.OrderByDescending(x => x.UpdatedAt).First())
                    .ToList();

                List<SrsStateUpsertDto> req = latest
                    .Select(x => x.ToDto())
                    .ToList();

                UpsertBatchResultDto? ack = await _remote.UpsertSrsAsync(req, ct);
                if (ack is not null)
                    await _srsRepo.MarkSyncedAsync(ack.Keys, ack.SyncedAt, ct);
            }

            await UploadSavedSensesOnceAsync(ct);
        }
        finally
        {
            // The flag is cleared in finally, so an exception or cancellation in any stage does
            // not block later calls.
            Interlocked.Exchange(ref _busy, 0);
        }
    }

    private async Task UploadSavedSensesOnceAsync(CancellationToken ct)
    {
        List<SavedSenseLocal> pendingSenses = await _senseRepo.LoadPendingBatchAsync(100, ct);
        if (pendingSenses.Count == 0)
            return;

        // dedup: DedupKey 기준 최신값 1개로
        List<SavedSenseLocal> latest = pendingSenses
            .GroupBy(x => x.DedupKey)
            .Select(g => g.OrderByDescending(x => x.UpdatedAt).First())
            .ToList();

        // 서버로 보낼 DTO로 변환: SenseJson -> SavedSenseUpsertDto
        List<SavedSenseUpsertDto> items = latest
            .Select(x =>
            {
                // A literal JSON null or malformed JSON yields null here and is filtered out below.
                try
                {
                    var dto = JsonSerializer.Deserialize<SavedSenseUpsertDto>(x.SenseJson);
                    return dto;
                }
                catch (JsonException)
                {
                    return null;
                }
            })
            .Where(x => x is not null)
            .Cast<SavedSenseUpsertDto>()
            .ToList();

        // If no entry's JSON could be turned into a DTO, nothing is sent and nothing is marked
        // synced.
        if (items.Count == 0)
            return;

        UpsertSavedSensesResponse ack = await _remote.UpsertSavedSensesAsync(items, ct);

        // 응답의 SyncedAt으로 로컬 SyncedAt 마킹
        await _senseRepo.MarkSyncedAsync(latest.Select(x => x.DedupKey), ack.SyncedAt, ct);
    }

   
}
