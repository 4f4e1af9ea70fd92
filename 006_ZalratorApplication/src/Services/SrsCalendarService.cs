/*
 * Serves SRS calendar days for a user within a month window, either for one learning book or for
 * one source root. Every argument is passed straight to the repository, with no filtering or
 * reshaping of its own.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Data.Interfaces;

namespace Zalrator.Application.Services
{
    public sealed class SrsCalendarService : ISrsCalendarService
    {
        private readonly ISrsCalendarRepository _repo;

        public SrsCalendarService(ISrsCalendarRepository repo)
        {
            _repo = repo;
        }

        public Task<List<SrsCalendarDayInfo>> GetByLearningBookAsync(
            string userId,
            string learningBookUid,
            DateTime monthStart,
            DateTime monthEnd,
            CancellationToken ct = default)
            => _repo.GetByLearningBookAsync(userId, learningBookUid, monthStart, monthEnd, ct);

        /// <summary>
        /// The month-named method delegates to the repository's GetBySourceRootAsync, passing the
        /// window bounds as given.
        /// </summary>
        public Task<List<SrsCalendarDayInfo>> GetMonthBySourceRootAsync(
            string userId,
            string sourceRootId,
            DateTime monthStart,
            DateTime monthEnd,
            CancellationToken ct = default)
            => _repo.GetBySourceRootAsync(userId, sourceRootId, monthStart, monthEnd, ct);
    }
}
