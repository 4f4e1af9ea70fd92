/*
 * Repository contract with two async writes: AddAsync takes AiUsageLog entries, and AddDirectAsync
 * takes AiDirectUsageLog entries.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces
{
    public interface IAiUsageLogRepository
    {
        Task AddAsync(AiUsageLog log, CancellationToken ct = default);
        Task AddDirectAsync(AiDirectUsageLog log, CancellationToken ct = default);
    }
}
