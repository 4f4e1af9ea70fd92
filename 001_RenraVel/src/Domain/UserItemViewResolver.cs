/*
 * Resolves the text shown for a lesson item, preferring the user's own version and falling back to
 * a shared one. Each method makes one per-user repository call. Only when that call yields null
 * does it make a second call, to the lesson-item or official-translation repository. The
 * repositories are injected once and only read, so the resolver holds no per-call state.
 */
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Domain;

public interface IUserItemViewResolver
{
    Task<string?> GetTargetChunksAsync(string userId, string itemUid, CancellationToken ct = default);
    Task<string?> GetNativeChunksAsync(string userId, string itemUid, string lang, CancellationToken ct = default);
    Task<string?> GetNativeAsync(string userId, string itemUid, string lang, CancellationToken ct = default);
}
public class UserItemViewResolver : IUserItemViewResolver
{
    private readonly IUserTargetChunksRepository _targetRepo;
    private readonly IUserNativeChunksRepository _nchunksRepo;
    private readonly IUserNativeRepository _nativeRepo;
    private readonly ILessonItemRepository _itemRepo;
    private readonly IOfficialTranslationRepository _official;

    /// <summary>
    /// The parameter names differ from the fields they fill: nativeRepo goes to the native-chunks
    /// field, and textRepo goes to the native-text field.
    /// </summary>
    public UserItemViewResolver(
        IUserTargetChunksRepository targetRepo, 
        IUserNativeChunksRepository nativeRepo, 
        IUserNativeRepository textRepo,
        ILessonItemRepository itemRepo, 
        IOfficialTranslationRepository official)
    {
        _targetRepo = targetRepo;
        _nchunksRepo = nativeRepo;
        _nativeRepo = textRepo;
        _itemRepo = itemRepo;
        _official = official;
    }

    public async Task<string?> GetTargetChunksAsync(string userId, string itemUid, CancellationToken ct = default)
    {
        var userChunkTarget = await _targetRepo.GetAsync(userId, itemUid, ct);
        // Only null triggers the fallback, so an empty string stored for the user is returned as
        // it is. With no user chunks, the lesson item's value from _itemRepo is returned.
        return userChunkTarget ?? await _itemRepo.GetAsync(itemUid, ct);
    }

    public async Task<string?> GetNativeChunksAsync(string userId, string itemUid, string lang, CancellationToken ct = default)
    {
        var userNativeChunk = await _nchunksRepo.GetAsync(userId, itemUid, lang, ct);
        // Native chunks fall back to the official translation for the same item and language. Null
        // comes back only when neither source has a value.
        return userNativeChunk ?? await _official.GetNativeChunksAsync(itemUid, lang, ct) ;
    }

    public async Task<string?> GetNativeAsync(string userId, string itemUid, string lang, CancellationToken ct = default)
    {
        var userNative = await _nativeRepo.GetAsync(userId, itemUid, lang, ct);
        return userNative ?? await _official.GetNativeAsync(itemUid, lang, ct);
    }
}
