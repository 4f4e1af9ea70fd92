/*
 * Stores a user's edits to one lesson item's target chunks, native chunks and native text. Each
 * method awaits one repository call. When isOverride is true, the value goes to a per-user
 * override repository keyed by user, lesson and item, plus language for native data. When it is
 * false, the value goes to the lesson item itself or to the official translation repository.
 */
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services;

public class UserItemViewLocalWriter : IUserItemViewWriter
{
  private readonly IUserTargetChunksRepository _targetRepo;
  private readonly IUserNativeChunksRepository _nchunksRepo;
  private readonly IUserNativeRepository _nativeRepo;
  private readonly ILessonItemRepository _itemRepo;
  private readonly IOfficialTranslationRepository _official;

  /// <summary>
  /// The constructor names differ from the fields: nativeRepo fills _nchunksRepo, and textRepo
  /// fills _nativeRepo.
  /// </summary>
  public UserItemViewLocalWriter(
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

  public async Task SetTargetChunksAsync(bool isOverride, string userId, string lessonUid, string itemUid, string chunks,
    CancellationToken ct = default)
  {
    if (isOverride)
    {
      await _targetRepo.UpsertAsync(userId, lessonUid, itemUid, chunks, ct);
    }
    else
    {
      // This path passes no lessonUid, so the item is addressed by user and item uid only.
      await _itemRepo.UpdateTargetChunksAsync(userId, itemUid, chunks, ct);
    }
  }

  public async Task SetNativeChunksAsync(bool isOverride, string userId, string lessonUid, string itemUid, string lang, string chunks,
    CancellationToken ct = default)
  {
    if (isOverride)
    {
      await _nchunksRepo.UpsertAsync(userId, lessonUid, itemUid, lang, chunks, ct);
    }
    else
    {
      await _official.UpsertNativeChunksAsync(userId, lessonUid, itemUid, lang, chunks, ct);
    }
  }

  public async Task SetNativeAsync(bool isOverride, string userId, string lessonUid, string itemUid, string lang, string native,
    CancellationToken ct = default)
  {
    if (isOverride)
    {
      await _nativeRepo.UpsertAsync(userId, lessonUid, itemUid, lang, native, ct);
    }
    else
    {
      await _official.UpsertNativeAsync(userId, lessonUid, itemUid, lang, native, ct);
    }
  }
}
