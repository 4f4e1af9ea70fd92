/*
 * Adds or removes a lesson in the user's library with the same link DTO, and pulls links changed
 * since an optional time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface IUserLessonLinkApiClient
    {
        Task<bool> AddToMyLibraryAsync(UserLessonLinkDto dto, CancellationToken ct);
        Task<bool> RemoveLessonLinkAsync(UserLessonLinkDto dto, CancellationToken ct);

        Task<List<UserLessonLink>?> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
