/*
 * Holds SRS settings keyed by user id. Both reads pair the setting with a notTrack flag, but only
 * GetAsync declares the setting nullable.
 */
using Zalrator.Domain.Entities;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface ISrsSettingRepository
{
    Task<(SrsSetting setting, bool notTrack)> GetNoTrackAsync(string userId, CancellationToken ct = default);
    Task<(SrsSetting? setting, bool notTrack)> GetAsync(string userId, CancellationToken ct = default);
    // UserId가 Key
    Task<SrsSetting> UpsertAsync(SrsSetting setting, CancellationToken ct = default);
    Task DeleteAsync(string userId);
}
