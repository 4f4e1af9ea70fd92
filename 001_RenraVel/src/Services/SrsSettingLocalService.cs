/*
 * Forwards each call unchanged to the settings repository. The insertedNow flag from the get
 * methods comes from the repository and tells the caller whether a row was created on that read.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services;

public class SrsSettingLocalService : ISrsSettingLocalService
{
    private ISrsSettingRepository _repo;
    public SrsSettingLocalService(ISrsSettingRepository repo)
    {
        _repo = repo;
    }
    public async Task<(SrsSetting setting, bool insertedNow)> GetNoTrackAsync(string userId, CancellationToken ct = default)
    {
        return await _repo.GetNoTrackAsync(userId, ct);
    }

    public async Task<(SrsSetting setting, bool insertedNow)> GetAsync(string userId, CancellationToken ct = default)
    {
        return await _repo.GetAsync(userId, ct);
    }
    public async Task<SrsSetting> UpsertAsync(SrsSetting setting, CancellationToken ct = default)
    {
        return await _repo.UpsertAsync(setting, ct);

    }
    /// <summary>
    /// Unlike the other methods, this one takes no cancellation token.
    /// </summary>
    public async Task DeleteAsync(string userId)
    {
        await _repo.DeleteAsync(userId);
    }
}
