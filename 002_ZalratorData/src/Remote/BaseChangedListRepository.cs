/*
 * Gives derived repositories a shared way to fetch the rows that changed since a given time, by
 * returning new lists of untracked entities. Subclasses supply expressions for the user predicate,
 * the updated-at timestamp and the deleted flag. ApplySinceFilter passes these to WithSinceFilter
 * together with the since value. The scoped overload then adds an optional extra predicate. Both
 * overloads start from the same since-filtered query, so a subclass only overrides ScopeCondition
 * to support scoping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Zalrator.Domain.Entities;
using Zalrator.Data.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Data.Remote
{
    public abstract class BaseChangedListRepository<TEntity> where TEntity : class
    {
        protected readonly RemoteDbContext _db;

        protected BaseChangedListRepository(RemoteDbContext db)
            => _db = db;

        /// <summary>
        /// These three expressions are rebuilt on each call and handed unchanged to
        /// WithSinceFilter; userId is baked into the user predicate.
        /// </summary>
        protected abstract Expression<Func<TEntity, bool>> UserCondition(string userId);
        protected abstract Expression<Func<TEntity, DateTime>> UpdatedAtSelector();
        protected abstract Expression<Func<TEntity, bool>> IsDeletedSelector();

        /// <summary>
        /// The default predicate matches every row, so without an override the scoped overload
        /// returns the same rows as the unscoped one.
        /// </summary>
        protected virtual Expression<Func<TEntity, bool>> ScopeCondition(string userId, string scopeUid) => _ => true;

        // --- Unscoped Version ---
        public virtual async Task<List<TEntity>> GetChangedListAsync(
                    string userId,
                    DateTime? since,
                    CancellationToken ct = default)
        {
            var query = ApplySinceFilter(
                _db.Set<TEntity>(),
                userId,
                since);

            // The entities are not tracked, so editing them changes nothing on a later
            // SaveChangesAsync unless they are attached first.
            return await query.AsNoTracking().ToListAsync(ct);
        }

        // --- Inkrementális szinkron, Scoped Version ---
        public virtual async Task<List<TEntity>> GetChangedListAsync(
                    string userId,
                    DateTime? since,
                    string scopeUid,
                    CancellationToken ct = default)
        {
            var query = ApplySinceFilter(
                _db.Set<TEntity>(),
                userId,
                since);

            // A null, empty or whitespace scopeUid skips scoping entirely and yields the unscoped
            // result.
            if (!string.IsNullOrWhiteSpace(scopeUid))
            {
                // The scope predicate is ANDed after the since filter, so a row must pass both to
                // be returned.
                query = query.Where(ScopeCondition(userId, scopeUid));
            }

            return await query.AsNoTracking().ToListAsync(ct);
        }

        /// <summary>
        /// Protected so that subclasses can build their own queries on the same since logic that
        /// both public overloads use.
        /// </summary>
        protected IQueryable<TEntity> ApplySinceFilter(
            IQueryable<TEntity> source,
            string userId,
            DateTime? since)
        {
            return source.WithSinceFilter(
                since,
                UserCondition(userId),
                UpdatedAtSelector(),
                IsDeletedSelector());
        }
    }
}
