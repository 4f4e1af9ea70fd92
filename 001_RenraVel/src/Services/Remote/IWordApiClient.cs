/*
 * Pulls Word entities changed since an optional time; the result may be null.
 */
using RenraVel.Services.Api;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface IWordApiClient
    {
        Task<List<Word>?> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
