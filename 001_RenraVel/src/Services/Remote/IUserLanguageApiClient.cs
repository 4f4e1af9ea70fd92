/*
 * Upserts one user language setting on the server and pulls UserLanguage records changed since an
 * optional time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Remote
{
    public interface IUserLanguageApiClient
    {
        Task<bool> UpsertAsync(UserLanguageDto dto, CancellationToken ct = default);

        Task<List<UserLanguage>?> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
