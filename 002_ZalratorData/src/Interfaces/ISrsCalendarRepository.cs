/*
 * Declares async lookups of a user's SrsCalendarDayInfo entries between monthStart and monthEnd,
 * filtered by learning book uid or by source root id.
 */
using Zalrator.Contracts.Shared;

namespace Zalrator.Data.Interfaces;

public interface ISrsCalendarRepository
{
    Task<List<SrsCalendarDayInfo>> GetByLearningBookAsync(string userId, string learningBookUid, DateTime monthStart, DateTime monthEnd, CancellationToken ct = default);
    Task<List<SrsCalendarDayInfo>> GetBySourceRootAsync(string userId, string sourceRootId, DateTime monthStart, DateTime monthEnd, CancellationToken ct = default);
}
