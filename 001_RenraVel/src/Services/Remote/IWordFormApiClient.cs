/*
 * Pulls WordForm entities changed since an optional time; the result may be null.
 */
using RenraVel.Services.Api;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface IWordFormApiClient
    {
        Task<List<WordForm>?> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
