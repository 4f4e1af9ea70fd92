/*
 * Reads and writes user notes in the local database, opening one short-lived context from the
 * factory per method. Single notes go through AddAsync, UpdateAsync, UpsertAsync and DeleteAsync;
 * batches go through UpsertRangeAsync, which skips any stored row whose UpdatedAt is newer than
 * the incoming one. Both upsert paths keep CreatedBy at the first known creator and set UpdatedBy
 * to the note's UserId. Queries select by note uid, by source table and uid, or by CreatedBy for
 * the personal and keyword lookups.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using RenraVel.Services.LocalRepositories;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace RenraVel.Services.LocalRepositories
{
    public class UserNoteLocalRepository : Zalrator.Domain.Interfaces.IUserNoteRepository
    {
        private readonly IDbContextFactory<LocalDbContext> _factory;

        public UserNoteLocalRepository(IDbContextFactory<LocalDbContext> factory)
        {
            _factory = factory;
        }

        public async Task UpsertRangeAsync(IEnumerable<UserNote> entities, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);

            // The input is materialised once, so it can be enumerated twice: once for the key list
            // and once for the loop.
            var list = entities.ToList();
            var uids = list.Select(e => e.NoteUid).ToArray();

            // A single query loads every stored row whose NoteUid is in the batch, keyed by
            // NoteUid for lookups in the loop.
            var existing = (await db.UserNotes
                .Where(x => uids.Contains(x.NoteUid))
                .ToListAsync(ct))
                .ToDictionary(x => x.NoteUid);

            foreach (var entity in list)
            {
                // If the stored UpdatedAt is later than the incoming one, the stored row stays as
                // is; equal timestamps do not count as newer, so the incoming values replace it.
                if (existing.TryGetValue(entity.NoteUid, out var local))
                {
                    // 로컬 변경 중이면(미동기화) 서버값으로 덮어쓰지 않음
                    if (local.UpdatedAt > entity.UpdatedAt)
                        continue;

                    // CreatedBy keeps the stored creator and falls back to the incoming UserId
                    // only when the stored value is null.
                    entity.CreatedBy = local.CreatedBy ?? entity.UserId;
                    entity.UpdatedBy = entity.UserId;

                    // SetValues copies the incoming scalar values onto the tracked row, so only
                    // differing columns are written; the incoming object itself is not attached.
                    db.Entry(local).CurrentValues.SetValues(entity);
                }
                else
                {
                    // INSERT
                    entity.CreatedBy = entity.UserId;
                    entity.UpdatedBy = entity.UserId;
                    await db.UserNotes.AddAsync(entity, ct);
                }
            }

            await db.SaveChangesAsync(ct);
        }

        public async Task AddAsync(UserNote note, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            await db.UserNotes.AddAsync(note, ct);
            await db.SaveChangesAsync(ct);
        }

        /// <summary>로컬 Note 수정 (로그인·오프라인 모두)</summary>
        public async Task UpdateAsync(UserNote note, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            // Update attaches the detached note and marks every property modified, so the whole
            // row is overwritten, including CreatedBy and UpdatedBy as passed in.
            db.UserNotes.Update(note);
            await db.SaveChangesAsync(ct);
        }

        public async Task UpsertAsync(UserNote note, CancellationToken ct)
        {
            using var db = await _factory.CreateDbContextAsync(ct);

            var existing = await db.UserNotes
                                    .FirstOrDefaultAsync(f => f.NoteUid == note.NoteUid, ct);
            if (existing == null)
            {
                // CreatedBy: 최초 생성자 고정
                note.CreatedBy = note.UserId;
                // UpdatedBy: 현재 변경자
                note.UpdatedBy = note.UserId;
                db.UserNotes.Add(note);
            }
            else
            {
                // CreatedBy: 기존 값 유지 (로컬에서는 생성자 바뀌지 않음)
                note.CreatedBy = existing.CreatedBy ?? note.UserId;
                // UpdatedBy: 항상 현재 변경자로 갱신
                note.UpdatedBy = note.UserId;
                db.Entry(existing).CurrentValues.SetValues(note);
            }

            await db.SaveChangesAsync(ct);
        }

        public async Task DeleteAsync(UserNote note, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            // Remove attaches a note from another context as Deleted, so its key must match a
            // stored row or SaveChangesAsync fails.
            db.UserNotes.Remove(note);
            await db.SaveChangesAsync(ct);
        }

        public async Task<UserNote?> GetByUidAsync(string noteUid, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            return await db.UserNotes.FirstOrDefaultAsync(x => x.NoteUid == noteUid, ct);
        }

        // 나의 노트(로그인 유저가 對상 문장에 등록한 note)
        public async Task<UserNote?> GetMineAsync(string sourceTable, string sourceUid, string loginUserId, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            // Ownership is judged by CreatedBy rather than UserId; with no match the result is
            // null.
            return await db.UserNotes.FirstOrDefaultAsync(x =>
                x.SourceTable == sourceTable &&
                x.SourceUid == sourceUid &&
                x.CreatedBy == loginUserId, ct);  // 로그인 유저 본인 note
        }

        // 최신순 정렬
        public async Task<List<UserNote>> GetAllBySourceAsync(string sourceTable, string sourceUid, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            return await db.UserNotes.Where(x => x.SourceTable == sourceTable && x.SourceUid == sourceUid)
                                    .OrderByDescending(x => x.UpdatedAt)
                                    .ToListAsync(ct);
        }

        /// <summary>카테고리 검색: 로그인 사용자 소유, 로컬·서버 모두 (오프라인 지원)</summary>
        public async Task<List<UserNote>> SearchAsync(string loginUserId, string keyword, int take = 50, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            // A null or all-whitespace keyword returns an empty list without querying.
            keyword = (keyword ?? "").Trim();
            if (keyword.Length == 0)
                return new List<UserNote>();

            // Example: the keyword " cat " is trimmed to "cat" and becomes the LIKE pattern
            // "%cat%", which matches it anywhere in TextIndex, limited to notes the user created.
            Expression<Func<UserNote, bool>> predicate = n =>
                n.CreatedBy == loginUserId &&
                EF.Functions.Like(n.TextIndex, string.Format("%{0}%", keyword));

            // Ordering comes before Take, so take=50 returns the 50 most recently updated matches.
            var list = await db.UserNotes
                .Where(predicate)
                .OrderByDescending(n => n.UpdatedAt)
                .Take(take)
                .ToListAsync(ct);

            return list;
        }

        public async Task<List<UserNote>> GetChangedListAsync(
                    string userId,
                    string lessonUid,
                    DateTime? since,
                    CancellationToken ct = default)
        {
            return await Task.FromResult(new List<UserNote>());
        }
    }
}
