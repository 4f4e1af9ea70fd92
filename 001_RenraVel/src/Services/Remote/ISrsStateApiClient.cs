/*
 * Pulls SrsState records changed since an optional time; the result may be null.
 */
using RenraVel.Services.Api;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote;

public interface ISrsStateApiClient
{
    Task<List<SrsState>?> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
}
