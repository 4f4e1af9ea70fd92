/*
 * Saves a user's note on a source record locally and hands the saved copy to the sync service.
 * SaveAsync runs UpsertAsync first, then converts the stored entity to a DTO and passes it to the
 * sync service keyed by its NoteUid. That DTO therefore carries the sanitized HTML and plain text
 * computed during the upsert. UpsertAsync finds the user's note by source table, source uid and
 * user id, then either adds a new one or updates it in place. Delete and search go straight to the
 * same repository, after an ownership check or a keyword check.
 */
using Zalrator.Domain.Entities;           // UserNote
using Zalrator.Domain.Interfaces;         // IUserNoteRepository
using RenraVel.Services.Sync;          // IUserNoteSyncService
using RenraVel.Helpers;    // NoteContentHelper   
using Zalrator.Contracts.Shared;          // UserNoteDto
using Zalrator.Contracts.Extensions;
namespace RenraVel.Services;

public class UserNoteLocalService : IUserNoteLocalService
{
    private readonly IUserNoteRepository _repo;
    private readonly IUserNoteSyncService _noteSync;

    public UserNoteLocalService(IUserNoteRepository repo, IUserNoteSyncService noteSync)
    {
        _repo = repo;
        _noteSync = noteSync;
    }

    // 儲存筆記後推入同步佇列
    public async Task SaveAsync(
        string userId,
        string sourceTable,
        string sourceUid,
        string lessonUid,
        string title,
        string deltaJson,
        string htmlRaw,
        CancellationToken ct = default)
    {
        // 若 htmlRaw 含 table 就視為已清洗，否則由 Helper 清洗
        var entity = await UpsertAsync(userId, sourceTable, sourceUid, lessonUid, title, deltaJson, htmlRaw, default);

        // 建 outbox
        var dto = entity.ToDto();

        // SaveAsync → 單筆上拋（id 指本地表）
        await _noteSync.EnqueueOrSaveAsync(entity.NoteUid, dto, ct);
    }





    // 本地新增或更新筆記
    public async Task<UserNote> UpsertAsync(
        string userId,
        string sourceTable,
        string sourceUid,
        string lessonUid,
        string title,
        string deltaJson,
        string htmlRaw,
        CancellationToken ct = default)
    {

        // TINY 弄來的 HTML 再依「系統名單」清一次（決定性）
        // Every note goes through it, tables included: the sanitizer's defaults keep
        // <table><thead><tr> and their cells, and drop scripts and event attributes.
        string htmlSanitized = NoteContentHelper.SanitizeHtml(htmlRaw);
        // The plain text comes from the sanitized HTML rather than the raw input, so the search
        // index matches the stored content.
        string textIndex = NoteContentHelper.ExtractPlainText(htmlSanitized);

        // The lookup key is (sourceTable, sourceUid, userId), so repeated saves by one user for
        // the same record update a single note instead of adding more.
        var mine = await _repo.GetMineAsync(sourceTable, sourceUid, userId, ct);

        if (mine is null)
        {
            // A new note gets a fresh GUID. A null title becomes "" and a blank delta becomes
            // "{}".
            mine = new UserNote
            {
                NoteUid = Guid.NewGuid().ToString(),
                UserId = userId,
                SourceTable = sourceTable,
                SourceUid = sourceUid,
                LessonUid = lessonUid,
                Title = title ?? "",
                DeltaJson = string.IsNullOrWhiteSpace(deltaJson) ? "{}" : deltaJson,
                HtmlSanitized = htmlSanitized,
                TextIndex = textIndex,
                CreatedBy = userId,
                UpdatedBy = userId,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
            };
            await _repo.AddAsync(mine, ct);
        }
        else
        {
            // On update, a null title or blank delta keeps the stored value. HTML and text index
            // are replaced on every call, while LessonUid and the creation fields stay unchanged.
            mine.Title = title ?? mine.Title;
            mine.DeltaJson = string.IsNullOrWhiteSpace(deltaJson) ? mine.DeltaJson : deltaJson;
            mine.HtmlSanitized = htmlSanitized;
            mine.TextIndex = textIndex;
            mine.UpdatedBy = userId;
            mine.UpdatedAt = DateTime.UtcNow;
            await _repo.UpdateAsync(mine, ct);
        }

        return mine;

    }

   
    public async Task<bool> DeleteAsync(string noteUid, string loginUserId, CancellationToken ct = default)
    {
        // 先判斷 login 的使用者是否為created者
        var tobeDeleted = await _repo.GetByUidAsync(noteUid, ct);

        // A missing note and another user's note both return false, so the caller cannot tell them
        // apart.
        if (tobeDeleted == null) return false;
        if (tobeDeleted.CreatedBy != loginUserId) return false;

        await _repo.DeleteAsync(tobeDeleted, ct);

        return true;
    }

    public Task<UserNote?> GetMineAsync(string sourceTable, string sourceUid, string loginUserId, CancellationToken ct = default)
        => _repo.GetMineAsync(sourceTable, sourceUid, loginUserId, ct);

    public async Task<List<UserNote>> SearchAsync(string loginUserId, string keyword, int take = 50, CancellationToken ct = default)
    {
        // A null or whitespace-only keyword, for example "  ", trims to "" and returns an empty
        // list without querying the repository.
        keyword = (keyword ?? "").Trim();
        if (keyword.Length == 0) return new();
        var rows = await _repo.SearchAsync(loginUserId, keyword, take, ct);
        return rows;
    }
}
