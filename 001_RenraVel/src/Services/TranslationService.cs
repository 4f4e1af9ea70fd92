/*
 * Stores and looks up translations keyed by target language, source table, source field and source
 * uid, mostly by delegating to the translation repository. Single writes build a Translation
 * stamped with the session user as creator and updater, and skip blank text. Lookups return the
 * text, the native voice, or dictionaries covering many uids in one call. CreateTranslation only
 * builds an entity with a fresh GUID, and such entities can be gathered and saved together through
 * AddItemsAsync.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;
namespace RenraVel.Services;

/// <summary>
/// 翻譯查詢服務
/// </summary>
public class TranslationService : ITranslationService {
    private readonly ITranslationRepository _repo;

    public TranslationService(ITranslationRepository repo) {
        _repo = repo;
    }

    public async Task AddOrUpdateAsync(
     string sourceLang,
     string translang,
     string lessonUid,
     string table,
     string field,
     string uid,
     string text,
     string nativeVoice = "", CancellationToken ct = default) {
        // Blank or whitespace text returns at once, so nothing is written for it.
        if (string.IsNullOrWhiteSpace(text)) return;
        // The user id is read from the shared session singleton at call time, and that same value
        // is recorded as both creator and updater.
        var userId = UserSession.Instance.UserId;
        // Unlike CreateTranslation, this sets no TranslationUid, Vendor or Model.
        var translation = new Translation {
            SourceLang = sourceLang,
            TransLang = translang,
            LessonUid = lessonUid,
            SourceTable = table,
            SourceField = field,
            SourceUid = uid,
            TranslationText = text,
            NativeVoice = nativeVoice,
            CreatedBy = userId,
            UpdatedBy = userId
        };

        await _repo.AddOrUpdateAsync(translation, ct);
    }

    public async Task UpdateNativeChunksAsync(
          string itemUid, string transLang, string nativeChunks, CancellationToken ct = default) {
        await _repo.UpdateNativeChunksAsync(itemUid, transLang, nativeChunks, ct);
    }

    public async Task UpdateNativeAsync(
       string itemUid, string transLang, string native, CancellationToken ct = default) {
        await _repo.UpdateNativeAsync(itemUid, transLang, native, ct);
    }

    public async Task AddItemsAsync(List<Translation> trans, CancellationToken ct = default) {
        await _repo.AddItemsAsync(trans, ct);
    }

    public async Task<string?> GetTranslationAsync(
        string transLang,
        string table,
        string field,
        string uid, CancellationToken ct=default
    ) {
        // When no row is found, the null-conditional access returns null instead of throwing.
        var translation = await _repo.GetTranslationAsync(transLang, table, field, uid, ct);
        return translation?.TranslationText;
    }
    public async Task<string?> GetNativeVoiceAsync(
        string transLang,
        string table,
        string field,
        string uid, CancellationToken ct = default
    ) {
        // This is the same lookup as GetTranslationAsync but returns the voice field, so asking
        // for both text and voice costs two repository reads.
        var translation = await _repo.GetTranslationAsync(transLang, table, field, uid, ct);
        return translation?.NativeVoice;
    }


    /// <summary>
    /// 依照來源 UID 查譯文文字 (一次查詢所有指定來源)
    /// </summary>
    public async Task<Dictionary<string, string>> GetTranslationsAsync(
        string transLang,
        string table,
       string field,
       IEnumerable<string> uids, CancellationToken ct = default
     ) {
        return await _repo.GetTranslationsAsync(transLang, table, field, uids, ct);
    }

    public async Task<Dictionary<string, Translation>> GetTranslationDictAsync(
    string transLang,
    string sourceTable,
    string sourceField,
    List<string> sourceUids, CancellationToken ct = default) {
        var dict = await _repo.GetTranslationDictAsync(transLang, sourceTable, sourceField, sourceUids, ct);
        return dict;
    }

    public Translation CreateTranslation(string sourceLang, string transLang, string lessonUid,
        string table, string field, string uid, string text, string nativeVoice, string? provider, string? model, string userId) {
        // Nothing is saved here. The entity gets a new GUID string as its uid plus the vendor and
        // model, and can be collected into a list for AddItemsAsync.
        return new Translation {
            TranslationUid = Guid.NewGuid().ToString(),  // ✅ 確保唯一性
            SourceLang = sourceLang,
            TransLang = transLang,
            LessonUid = lessonUid,
            SourceTable = table,
            SourceField = field,
            SourceUid = uid,
            TranslationText = text,
            NativeVoice = nativeVoice,
            Vendor = provider,
            Model = model,
            CreatedBy = userId,
            UpdatedBy = userId
        };
    }
}

/// <summary>
/// 查詢參數封裝
/// </summary>
public class TranslationQuery {
    /// <summary>
    /// Holds the same four keys that the lookups above take as separate arguments.
    /// </summary>
    public string TransLang { get; set; }
    public string SourceTable { get; set; }
    public string SourceField { get; set; }
    public string SourceUid { get; set; }
}
