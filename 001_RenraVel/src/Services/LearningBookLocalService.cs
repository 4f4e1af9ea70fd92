/*
 * Manages the user's learning books. Each change is written to the local repository first and then
 * handed to the learning-book sync service under the same book uid, while reads go to the local
 * repository alone. One list overload also starts a remote sync in the background and returns
 * local data without waiting for it.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.LocalRepositories;
using RenraVel.Services.Sync;
using System;
using System.Collections.Generic;
using Zalrator.Contracts.Extensions;
using Zalrator.Contracts.Shared;

namespace RenraVel.Services
{
    public class LearningBookLocalService: ILearningBookLocalService
    {
        private readonly ILearningBookRepository _localRepo;
        private readonly ILearningBookSyncService _learningBookSync;
        private readonly ISyncQueueRepository _syncQueue;

        public LearningBookLocalService(ILearningBookRepository local, ILearningBookSyncService learningBookSync, ISyncQueueRepository syncQueue)
        {
            _localRepo = local;
            _learningBookSync = learningBookSync;
            _syncQueue = syncQueue;
        }
        /// <summary>
        /// Builds a book with a fresh GUID uid and the given user as owner, creator and last
        /// updater, saves it locally, then passes its DTO to the sync service. It returns true
        /// whenever both awaits finish; failures reach the caller as exceptions, not as false.
        /// </summary>
        public async Task<bool> AddBookAsync(string userID, string langTarget, string title, CancellationToken ct = default)
        {
            var book = new LearningBook
            {
                LBUid = Guid.NewGuid().ToString(),
                LangTarget = langTarget,
                Title = title,
                UserId = userID,
                CreatedBy = userID,
                UpdatedBy = userID
            };
            await AddAsync(book, ct);

            var dto = book.ToDto();
            await _learningBookSync.EnqueueOrUploadAsync(book.LBUid, dto, ct);

            return true;
        }
        /// <summary>
        /// The whole entity is written locally, and the DTO's LBUid keys the sync call, so the book
        /// passed in must already carry its uid.
        /// </summary>
        public async Task RenameAsync(LearningBook learningBook, CancellationToken ct = default)
        {
            await _localRepo.UpdateAsync(learningBook,ct);
            var dto = learningBook.ToDto();
            //觸發rename api
            await _learningBookSync.EnqueueOrRenameAsync(dto.LBUid, dto, ct);
        }
        public async Task<bool> SetArchivedAsync(string lbUid, bool isArchived, CancellationToken ct = default)
        {
            await _localRepo.SetArchivedAsync(lbUid, isArchived, ct);
            var _ = new LearningBookArchivedDto(lbUid, isArchived);

            //觸發set archived API
            await _learningBookSync.EnqueueOrSetArchivedAsync(lbUid, isArchived, ct);
            return true;
        }
        /// <summary>
        /// The local row is removed before the sync call, so the book is gone locally even if the
        /// sync call throws.
        /// </summary>
        public async Task<bool> DeleteAsync(string lbUid, CancellationToken ct = default)
        {
            await _localRepo.DeleteAsync(lbUid, ct);
            //觸發delete API
            await _learningBookSync.EnqueueOrDeleteAsync(lbUid, ct);
            return true;
        }
        /// <summary>
        /// Reads the local list, then starts SyncFromRemoteAndNotifyAsync on the thread pool
        /// without awaiting it and returns at once. onRemoteUpdated is handed to that sync, and ct
        /// also decides whether the background task starts at all.
        /// </summary>
        public async Task<List<LearningBook>> GetListAsync(string userId, string langTarget, Action onRemoteUpdated, CancellationToken ct = default)
        {
            var items = await GetListAsync(userId, langTarget, ct);
            _ = Task.Run(async () =>
            {
                await _learningBookSync.SyncFromRemoteAndNotifyAsync(
                    userId,
                    onRemoteUpdated: onRemoteUpdated,
                    ct: ct);
            }, ct);

            return items;
        }
        public async Task AddAsync(LearningBook learningBook, CancellationToken ct = default)
        {
            await _localRepo.AddAsync(learningBook, ct);
        }
        public async Task<string?> GetTitleAsync(string lbUid, CancellationToken ct = default)
        {
            return await _localRepo.GetTitleAsync(lbUid, ct);
        }
        public async Task<List<LearningBook>> GetListAsync(string userId, string langTarget, CancellationToken ct = default)
        {
            return await _localRepo.GetListAsync(userId, langTarget, ct);
        }
        public async Task<int> ItemCountAsync(string lbUid, CancellationToken ct = default)
        {
            return await _localRepo.ItemCountAsync(lbUid, ct);
        }
        public async Task<int> GetTotalDueCountByBookAsync(string userId, string lbUid, DateTime localCutoff, CancellationToken ct = default)
        {
            return await _localRepo.GetTotalDueCountByBookAsync(userId, lbUid, localCutoff, ct);
        }
    }
}
