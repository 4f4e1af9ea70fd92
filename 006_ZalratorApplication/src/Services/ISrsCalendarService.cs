/*
 * Provides per-day SRS calendar information for one user over a month range, scoped either by
 * learning book or by source root.
 */
using Zalrator.Contracts.Shared;

namespace Zalrator.Application.Services;

public interface ISrsCalendarService
{
    Task<List<SrsCalendarDayInfo>> GetByLearningBookAsync( string userId, string learningBookUid, DateTime monthStart, DateTime monthEnd, CancellationToken ct = default );
    Task<List<SrsCalendarDayInfo>> GetMonthBySourceRootAsync( string userId, string sourceRootId, DateTime monthStart, DateTime monthEnd, CancellationToken ct = default );
}
