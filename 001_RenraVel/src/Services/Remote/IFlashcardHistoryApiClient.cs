/*
 * Fetches flashcard history records changed since an optional point in time, as domain entities.
 */
using RenraVel.Services.Api;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote
{
    public interface IFlashcardHistoryApiClient
    {
        Task<List<FlashcardHistory>> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
