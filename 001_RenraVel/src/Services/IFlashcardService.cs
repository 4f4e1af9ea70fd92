using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Provides methods for building and managing flashcard queues.
    /// </summary>
    public interface IFlashcardService
    {
        /// <summary>
        /// Builds a queue of flashcards based on the provided request parameters, grade mapping(From UI).
        /// </summary>
        /// <param name="req">The flashcard queue request containing parameters such as user ID, mode, learning book ID, etc.</param>
        /// <param name="gradeMaps">A dictionary mapping grades to their numerical values.</param>
        /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A Task representing the asynchronous operation, containing a read-only list of FlashcardModel objects.</returns>
        Task<IReadOnlyList<FlashcardModel>> BuildQueueAsync(
            FlashcardQueueRequest req,
            Dictionary<string, int> gradeMaps,
            CancellationToken ct = default);

        /// <summary>
        /// Submits a review grade for a flashcard entry and returns the updated SRS state.
        /// </summary>
        Task<SrsState> SubmitReviewAsync(
            string userId,
            string entryId,
            FsrsGrade grade,
            string lexemeKey,
            CancellationToken ct = default);
    }
}
