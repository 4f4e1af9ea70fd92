using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Per-user SRS settings stored locally.
    /// </summary>
    public interface ISrsSettingLocalService
    {
        /// <summary>
        /// insertedNow is true when the call had to create the row; the NoTrack variant reads
        /// without change tracking.
        /// </summary>
        Task<(SrsSetting setting, bool insertedNow)> GetNoTrackAsync(string userId, CancellationToken ct = default);
        /// <summary>
        /// Tracked variant, for callers that will modify the setting.
        /// </summary>
        Task<(SrsSetting setting, bool insertedNow)> GetAsync(string userId, CancellationToken ct = default);
        
        /// <summary>
        /// Persists or updates a <see cref="SrsSetting"/> entity to the local database.
        /// </summary>
        /// <remarks>If an existing record is not found for the given user, a new record will be created.</remarks>
        Task<SrsSetting> UpsertAsync(SrsSetting setting, CancellationToken ct = default);
        /// <summary>
        /// Takes no cancellation token.
        /// </summary>
        Task DeleteAsync(string userId);
    }
}
