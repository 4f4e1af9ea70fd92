/*
 * Request record with a user id, flashcard entries, review and new caps defaulting to 200 and 20,
 * and an optional time.
 */
namespace Zalrator.Contracts.Shared;

public record FlashcardQueueRequest(
    string UserId,
    IReadOnlyList<FlashcardEntry> Entries,
    int MaxReview = 200,
    int MaxNew = 20,
    DateTime? Now = null);
