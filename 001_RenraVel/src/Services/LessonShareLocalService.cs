/*
 * Handles lesson sharing on the device. Every write first checks that the caller owns the lesson.
 * It then writes LessonShare rows to the local repository and hands a DTO of each row to the share
 * sync service, which sends or queues the change. The read methods take rows from the repositories
 * and swap in a title translated into the native language, using one translation lookup per call.
 * When a lesson has no translation, its own title is kept.
 */
using Zalrator.Application.Models;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ReadModels;
using Zalrator.Contracts.Shared;
using Zalrator.Contracts.Extensions;
using RenraVel.Services.Sync;
using Microsoft.Extensions.Logging;

namespace RenraVel.Services;

public class LessonShareLocalService : ILessonShareLocalService
{
	private readonly ILessonShareRepository _repo;
	private readonly ILessonShareSyncService _shareSync;
	private readonly IFriendRepository _friendRepo;

	private readonly ILessonRepository _lessonRepo;
	private readonly ITranslationService _transService;
	
	private readonly ILogger<LessonShareSyncService> _logger;

	public LessonShareLocalService(ILessonShareRepository repo, ILessonShareSyncService shareSync, IFriendRepository friendRepo, ILessonRepository lessonRepo, ITranslationService transService, ILogger<LessonShareSyncService> logger)
	{
		_repo = repo;
		_shareSync = shareSync;
		_friendRepo = friendRepo;
		_lessonRepo = lessonRepo;

		_transService = transService;
		_logger = logger;
	}

	public async Task UpdateTargetsAsync(string lessonUid, string userId, List<string> shareUserIds, List<string> unshareUserIds, CancellationToken ct = default)
	{
		// Returns before the ownership check when both lists are empty, so that case never throws.
		if ((shareUserIds.Count + unshareUserIds.Count) == 0) return;


		// 1) 先驗證本人 owner
		var existsMine = await _lessonRepo.ExistsAsync(lessonUid, userId, ct);
		if (!existsMine)
			throw new InvalidOperationException("僅能分享本人擁有的課程");

		// Rows built here get no ShareUid, unlike ShareAsync. Share targets are added before
		// unshare targets, so an id that appears in both lists produces two rows, with the
		// deletion one second.
		var shares = new List<LessonShare>();
		foreach (var x in shareUserIds)
		{
			var share = new LessonShare
			{
				OwnerUserId = userId,
				LessonUid = lessonUid,
				TargetUserId = x,
				IsToDelete = false
			};
			shares.Add(share);

		}

		foreach (var x in unshareUserIds)
		{
			var share = new LessonShare
			{
				OwnerUserId = userId,
				LessonUid = lessonUid,
				TargetUserId = x,
				IsToDelete = true
			};
			shares.Add(share);

		}
		
		await _repo.UpsertRangeAsync(shares, ct);

		// The sync runs in the background and is not awaited. The method returns once the rows are
		// stored, and exceptions raised during sync never reach the caller. Passing ct lets a
		// cancelled token stop the loop.
		_ = Task.Run(async () =>
		{
			foreach (var share in shares)
			{
				if(share.IsToDelete==false)
				{
					await _shareSync.EnqueueOrShareAsync(share.ToDto() , ct);
					
				}
				else
				{
					await _shareSync.EnqueueOrUnshareAsync(share.ToDto(), ct);
				}
			}
		}, ct);

	}

	/// <summary>
	/// Returns false when the share already exists, and true when a new share was stored and handed
	/// to sync.
	/// </summary>
	public async Task<bool> ShareAsync(string lessonUid, string ownerUserId, string targetUserId, CancellationToken ct = default)
	{
		// 1) 先驗證email是否系統中使用者
		var existfriend = await _friendRepo.GetFriendAsync(targetUserId, ct);
		if (existfriend == null)
			throw new InvalidOperationException("找不到使用者");
		else
			targetUserId = existfriend.UserId;
		
		// 2) 先驗證本人 owner
		var existsMine = await _lessonRepo.ExistsAsync(lessonUid, ownerUserId, ct);
		if (!existsMine)
			throw new InvalidOperationException("僅能分享本人擁有的課程");



		// 3) 已存在則略過
		if(await _repo.ExistsAsync(lessonUid, ownerUserId, targetUserId, ct))
			return false;

		var share = new LessonShare
		{
			ShareUid = Guid.NewGuid().ToString(),
			OwnerUserId = ownerUserId,
			LessonUid = lessonUid,
			TargetUserId = targetUserId,
			IsToDelete = false
		};

		// Stored locally first and then synced with an await, so a sync failure surfaces to the
		// caller after the row already exists.
		await _repo.AddAsync(share, ct);

		// 4) 推入同步佇列（離線先暫存）
		await _shareSync.EnqueueOrShareAsync(share.ToDto(), ct);

		return true;
	}

	public async Task UnshareAsync(string lessonUid, string ownerUserId, string targetUserId, CancellationToken ct = default)
	{
		//先檢查本人是否為lesson所有人，若不是則不能做
		var existsMine = await _lessonRepo.GetByUidAsync(lessonUid , ct);
		// Ownership is checked on the loaded lesson's OwnerId here, not with ExistsAsync as in the
		// other write methods.
		if (existsMine.OwnerId != ownerUserId)
			throw new InvalidOperationException("Only the owner can unshare this lesson.");


		var existing = new LessonShare
		{
			OwnerUserId = ownerUserId,
			LessonUid = lessonUid,
			TargetUserId = targetUserId,
			IsToDelete= true
		};
		// Removed at once, as UpdateTargetsAsync does (UpsertRangeAsync deletes a share marked for
		// deletion): the lists and the re-share check do not count it any more.
		await _repo.UpsertRangeAsync([existing], ct);

		await _shareSync.EnqueueOrUnshareAsync(existing.ToDto(), ct);
	}

	public async Task<IReadOnlyList<LessonShare>> ListTargetsAsync(string lessonUid, CancellationToken ct = default)
		=> await _repo.ListTargetsAsync(lessonUid, ct);



	public async Task<IReadOnlyList<MyPublishedSummary>> ListMyPublishedSummaryAsync(
		string ownerId, string keyword, string? langTarget, string? langNative, VisibilityLevel visibility, CancellationToken ct = default)
	{

		// langNative is not passed to the repository; it is used only for the translation lookup
		// below.
		var rows = await _repo.ListMyPublishedSummaryAsync(ownerId, keyword, langTarget, visibility, ct);

		var uids = rows.Select(x => x.LessonUid).ToList();
		var transDict = await _transService.GetTranslationsAsync(langNative, "Lesson", "LessonTitle", uids);

		return rows.Select(s => s with
		{
			NativeTitle = transDict.TryGetValue(s.LessonUid, out var t) ? t : s.LessonTitle
		}).ToList();
	}

	public async Task<List<LessonOption>> SearchMyOwnLessonsAsync(
		string ownerUserId, string? keyword, string? langTarget, string? langNative, int take = 50, CancellationToken ct = default)
	{
		// A null keyword becomes an empty string before the repository call.
		keyword = keyword?.Trim() ?? string.Empty;

		// 1) 直接用現有 repo：取「我自己擁有」的課程清單
		var mine = await _lessonRepo.GetListAsync(
			userId: ownerUserId,
			scope : LessonScope.Mixed ,level:"",
			courseUid: null,
			keyword: keyword,
			langTarget: langTarget,
			ct: ct);

		if (mine.Count == 0)
			return new();

		// 2) 用 Take(...) 控制回傳數量，並取出 UID 清單
		var top = mine.Take(take).ToList();
		var uids = top.Select(x => x.LessonUid).ToList();

		// 3) 一次查詢所有課程標題的翻譯
		var transDict = await _transService.GetTranslationsAsync(langNative, "Lesson", "LessonTitle", uids);

		// 4) 對應 UI 需要的投影
		var result = top.Select(x =>
		{

			string translationTitle = transDict.TryGetValue(x.LessonUid, out var t) && !string.IsNullOrWhiteSpace(t)
				                          ? t
				                          : x.LessonTitle;

			return new LessonOption(x.LessonUid, x.LessonTitle, translationTitle, x.Visibility);
		}).ToList();

		return result;
	}

	public async Task<List<ShareTargetBrief>> GetTargetsByLessonAsync(string ownerUserId, string lessonUid, CancellationToken ct = default)
	{
		var shares = await _repo.GetTargetsByLessonAsync(ownerUserId, lessonUid, ct);

		// When the target user or its DisplayName is missing, the user id stands in as the name.
		// Email may be null.
		var result = shares.Select(s => new ShareTargetBrief(s.TargetUserId, s.TargetUser?.DisplayName ?? s.TargetUserId, s.TargetUser?.Email)).ToList();

		return result;
	}



	public async Task<List<SharedLessonBrief>> GetLessonsSharedToTargetAsync(string ownerUserId, string targetUserId, string keyword, string langTarget, string langNative, int page = 1, int pageSize = 50, CancellationToken ct = default)
	{
		// Paging and keyword filtering are done by the repository; this method only adds
		// translated titles to the page it gets back.
		var shares = await _repo.GetLessonsSharedToTargetAsync(ownerUserId, targetUserId, keyword, langTarget, page, pageSize, ct);

		var uids = shares.Select(x => x.LessonUid).ToList();
		var transDict = await _transService.GetTranslationsAsync(langNative, "Lesson", "LessonTitle", uids);

		return shares.Select(s => s with
		{
			NativeTitle = transDict.TryGetValue(s.LessonUid, out var t) ? t : s.LessonTitle
		}).ToList();
	}

}
