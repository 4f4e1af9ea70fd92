/*
 * Stores a word sense the user chose into the local repository, then asks the upload sync service
 * to push pending changes. The entity holds the individual dto fields and also the whole dto
 * serialized as JSON. It is keyed for deduplication by sentence item, lexeme and sense.
 */
using System.Text.Json;
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;
using RenraVel.Services.Sync;

namespace RenraVel.Services;

public sealed class SavedSenseService
{
    private readonly ISavedSenseLocalRepository _repo;
    private readonly IUploadSyncService _uploadSync;

    public SavedSenseService(ISavedSenseLocalRepository repo, IUploadSyncService uploadSync)
    {
        _repo = repo;
        _uploadSync = uploadSync;
    }

    // Lưu sense 
    public async Task SaveSenseAsync(SavedSenseUpsertDto dto, CancellationToken ct)
    {
       var uid = UserSession.Instance.UserId;
        var senseJson = JsonSerializer.Serialize(dto);

        // SyncedAt is reset to null on every save, so a re-saved sense counts as not yet uploaded
        // even if an earlier version was.
        var local = new SavedSenseLocal
        {
            DedupKey = SavedSenseKeys.DedupKey(dto.SentenceLessonItemUid, dto.LexemeKey, dto.SenseKey),
            LangTarget = dto.LangTarget,
            LangNative = dto.LangNative,
            LessonUid = dto.LessonUid,
            SentenceLessonItemUid = dto.SentenceLessonItemUid,
            LexemeKey = dto.LexemeKey,
            Surface = dto.Surface,
            Lemma = dto.Lemma,
            SenseKey = dto.SenseKey,
            SenseIndex = dto.SenseIndex,
            PartOfSpeech = dto.PartOfSpeech,
            Meaning = dto.Meaning,
            Definition = dto.Definition,
            SenseJson = senseJson,
            UpdatedAt = DateTime.UtcNow,
            SyncedAt = null,
        };

        // The local upsert finishes before the sync kick, so the upload runs after the row is
        // stored. The DedupKey is built from the same three keys each time, so saving one sense
        // twice gives the same key.
        await _repo.UpsertLocalAsync(local, ct);

        // Tự động đẩy lên cloud
        await _uploadSync.TryKickAsync(ct);
    }
}
