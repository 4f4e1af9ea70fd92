using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Stores translations keyed by language, table, field and uid.
    /// </summary>
    public interface ITranslationService
    {
        /// <summary>
        /// Adds a new translation or updates the translation text for an existing entry.
        /// </summary>
        /// <param name="lessonUid">
        /// The parent Lesson UID. Must be a valid foreign key in the Lessons table.
        /// </param>
        /// <param name="table">
        /// The logical table name (e.g. "Sentences", "Words") that the translation belongs to.
        /// Used to uniquely identify the target row together with Field and Uid.
        /// </param>
        /// <param name="field">
        /// The logical field/column being translated (e.g. "Text", "Content").
        /// Used to uniquely identify the target row together with Table and Uid.
        /// </param>
        /// <param name="uid">
        /// The UID of the sentence, word, or other entity being translated.
        /// </param>
        /// <param name="text">
        /// The translated text to insert or update.
        /// </param>
        /// <param name="nativeVoice">Optional.Native-language text to be read with the translation</param>
        /// <returns>Task</returns>
        Task AddOrUpdateAsync(
            string sourceLang,
            string translang,
            string lessonUid,
            string table,
            string field,
            string uid,
            string text,
            string nativeVoice = "",
            CancellationToken ct = default);

        /// <summary>
        /// Updates only the native text of an existing item.
        /// </summary>
        Task UpdateNativeAsync(
                    string itemUid,
                    string transLang,
                    string native,
                    CancellationToken ct = default);


        /// <summary>
        /// Same as UpdateNativeAsync, but for the chunked native text.
        /// </summary>
        Task UpdateNativeChunksAsync(
                    string itemUid,
                    string transLang,
                    string nativeChunks,
                    CancellationToken ct = default);



        /// <summary>
        /// Adds many translations in one call.
        /// </summary>
        Task AddItemsAsync(List<Translation> trans, CancellationToken ct = default);

        /// <summary>
        /// Returns null when there is no translation.
        /// </summary>
        Task<string?> GetTranslationAsync(
            string transLang,
            string table,
            string field,
            string uid,
            CancellationToken ct = default);

        /// <summary>
        /// Gets NativeVoice Text to pronoutce together with translation
        /// </summary>
        Task<string?> GetNativeVoiceAsync(
            string transLang,
            string table,
            string field,
            string uid,
            CancellationToken ct = default);

        /// <summary>
        /// Keyed by uid; uids without a translation can be absent from the result.
        /// </summary>
        Task<Dictionary<string, string>> GetTranslationsAsync(
            string transLang,
            string table,
            string field,
            IEnumerable<string> uids,
            CancellationToken ct = default);


        /// <summary>
        /// Returns the whole Translation entity rather than its text.
        /// </summary>
        Task<Dictionary<string, Translation>> GetTranslationDictAsync(
            string transLang,
            string sourceTable,
            string sourceField,
            List<string> sourceUids,
            CancellationToken ct = default);

        /// <summary>
        /// Synchronous, so it only builds the entity; pass it to AddItemsAsync to store it.
        /// </summary>
        Translation CreateTranslation(
            string sourceLang,
            string transLang,
            string lessonUid,
            string table,
            string field,
            string uid,
            string text,
            string nativeVoice,
            string provider,
            string model,
            string userId);
    }
}
