namespace RenraVel.Services.Sync;

/// <summary>
/// Client for uploading unsynchronized records from local to server database.
/// </summary>
public interface IUpSyncApiClient
{
    /// <summary>
    /// Uploads unsynchronized lessons to the server.
    /// </summary>
    /// <param name="batchSize">The number of records to upload per batch.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task<int> UploadUnsyncedLessonsAsync(int batchSize = 100, CancellationToken ct = default);

    /// <summary>
    /// Uploads unsynchronized lesson items with their translations to the server.
    /// </summary>
    /// <param name="batchSize">The number of items to upload per batch.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task<int> UploadUnsyncedLessonItemsAsync(int batchSize = 20, CancellationToken ct = default);

    /// <summary>
    /// Uploads unsynchronized translations to the server.
    /// </summary>
    /// <param name="batchSize">The number of translations to upload per batch.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task<int> UploadUnsyncedTranslationsAsync(int batchSize = 20, CancellationToken ct = default);

    /// <summary>
    /// Uploads unsynchronized words (splits) to the server.
    /// </summary>
    /// <param name="batchSize">The number of words to upload per batch.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task<int> UploadUnsyncedWordsAsync(int batchSize = 20, CancellationToken ct = default);
}
