/*
 * Saves one user note and pulls a lesson's notes changed since a time; lessonUid comes before
 * since here.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface IUserNoteApiClient
    {
        Task<bool> SaveAsync(UserNoteDto dto, CancellationToken ct = default);
        Task<List<UserNote>?> GetChangedListAsync(string lessonUid, DateTime? since, CancellationToken ct = default);
    }
}
