/*
 * Stores and queries learning books in a local Entity Framework database, implementing
 * ILearningBookRepository. Every method opens its own short-lived context from the factory and
 * disposes it before returning, so entities handed out are detached. Sync data is merged through
 * UpsertRangeAsync, while local edits, archiving and soft deletion stamp the current session user
 * and time. Item and due-review counts are also scoped to a single book.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
	public class LearningBookLocalRepository : ILearningBookRepository
	{
		/// <summary>
		/// Each call creates a fresh context from this factory, so no tracked state carries over
		/// between calls.
		/// </summary>
		private readonly IDbContextFactory<Zalrator.Data.LocalDbContext> _factory;

		public LearningBookLocalRepository(IDbContextFactory<Zalrator.Data.LocalDbContext> factory)
		{
			_factory = factory;
		}

		public async Task UpsertRangeAsync(IEnumerable<LearningBook> entities, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);
			var list = entities.ToList();
			// The keys are materialised into an array so the existing rows can be loaded in one
			// query rather than one per entity.
			var uids = list.Select(e => e.LBUid).ToArray();

			var existing = (await db.LearningBooks
				.Where(x => uids.Contains(x.LBUid))
				.ToListAsync(ct))
				.ToDictionary(x => x.LBUid);

			foreach (var e in list)
			{
				// Incoming books with no stored row are inserted as given; matching ones are
				// merged into the tracked stored row.
				if (!existing.TryGetValue(e.LBUid, out var ex))
				{
					await db.LearningBooks.AddAsync(e, ct);
					continue;
				}

				RenraVel.Services.EntityCloner.ApplyChanges(e, ex);

				// These values come from sync, so the stored row is stamped with the merge time,
				// which marks it as no longer pending upload.
				ex.SyncedAt = DateTime.UtcNow;
			}

			// Inserts and merges are written in a single save at the end, so a failure leaves none
			// of them stored.
			await db.SaveChangesAsync(ct);
		}
		public async Task AddAsync(LearningBook learningBook, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			db.LearningBooks.Add(learningBook);
			await db.SaveChangesAsync(ct);

		}
		public async Task UpdateAsync(LearningBook learningBook, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			db.LearningBooks.Update(learningBook);
			await db.SaveChangesAsync(ct);
		}

		public async Task SetArchivedAsync(string lbUid, bool isArchived, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			// The row comes back untracked from a separate context, so the Update call below
			// attaches it here and marks it modified before saving.
			var existing = await GetByUidAsync(lbUid, ct);

			// An unknown uid is ignored and nothing is saved.
			if (existing != null)
			{
				existing.IsArchived = isArchived;
				existing.UpdatedAt = DateTime.UtcNow;
				existing.UpdatedBy = RenraVel.Models.UserSession.Instance.UserId;

				db.LearningBooks.Update(existing);
				await db.SaveChangesAsync(ct);
			}
		}

		public async Task DeleteAsync(string lbUid, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			var existing = await GetByUidAsync(lbUid, ct);

			if (existing != null)
			{
				// This is a soft delete: the row stays in the table with both flags set, and
				// GetListAsync then leaves it out.
				existing.IsDeleted = true;
				existing.IsToDelete = true;
				existing.UpdatedAt = DateTime.UtcNow;
				existing.UpdatedBy = RenraVel.Models.UserSession.Instance.UserId;

				db.LearningBooks.Update(existing);
				await db.SaveChangesAsync(ct);
			}
		}
		public async Task<LearningBook> GetByUidAsync(string lbUid, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			var lb = await db.LearningBooks
				.AsNoTracking()
				.FirstOrDefaultAsync(b => b.LBUid == lbUid, ct);

			return lb;
		}

		public async Task<string> GetTitleAsync(string lbUid, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			var lb = await db.LearningBooks
				.AsNoTracking()
				.FirstOrDefaultAsync(b => b.LBUid == lbUid, ct);

			// Returns null when no book has this uid.
			return lb?.Title;
		}
		public async Task<List<LearningBook>> GetListAsync(string userId, string langTarget, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			// Archived and deleted books are left out, and the result is sorted by title.
			return await db.LearningBooks
				.Where(b => b.UserId == userId && b.LangTarget == langTarget && b.IsArchived == false && b.IsDeleted == false)
				.OrderBy(b => b.Title)
				.ToListAsync(ct);
		}
		public async Task<int> ItemCountAsync(string lbUid, CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			return await db.LearningItems
				.CountAsync(li => li.LBUid == lbUid && li.IsArchived == false, ct);
		}
		public async Task<int> GetTotalDueCountByBookAsync(
			string userId,
			string learningBookUid,
			DateTime cutoffUtc,
			CancellationToken ct = default)
		{
			await using var db = await _factory.CreateDbContextAsync(ct);

			// A Local or Unspecified value is shifted from local time to UTC, and a Utc value is
			// kept as is, so the comparison with DueAt below is done in UTC.
			cutoffUtc = cutoffUtc.ToUniversalTime();

			// JOIN SrsState -> LearningItem pour restreindre au LB
			return await db.SrsStates.AsNoTracking()
				.Join(
					db.Set<LearningItem>().AsNoTracking(),
					s => s.SourceRootId,
					li => li.LearningItemUid,
					(s, li) => new { s, li }
				)
				.Where(x => x.s.UserId == userId
						 && x.s.SourceTable == "LearningItem"
						 && x.li.LBUid == learningBookUid)        // 🔑 restriction au LB
				.Where(x => x.s.DueAt != null && x.s.DueAt <= cutoffUtc)
				.Select(x => x.s.SrsUid)
				.CountAsync(ct);
		}
		public async Task<List<LearningBook>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
		{
			return await Task.FromResult(new List<LearningBook>());
		}
	}
}
