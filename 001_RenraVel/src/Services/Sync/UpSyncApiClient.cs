/*
 * Pushes locally pending lessons, lesson items, translations and words to the server in batches.
 * Each method asks the repository for pending rows and posts them as one request to its own upsync
 * route. Only after a successful response does it stamp every sent row's UploadedAt with the UTC
 * time and save through the same repository. A zero result comes back both when nothing is pending
 * and when the post fails, so the return value does not tell those cases apart.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Services.Api;
using RenraVel.Services.LocalRepositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Sync;
public class UpSyncApiClient : IUpSyncApiClient
{
    private readonly ILocalRepository _repo;
    private readonly IBaseApiClient _client;

    public UpSyncApiClient(ILocalRepository repo, IBaseApiClient client)
    {
        _repo = repo;
        _client = client;
    }

    /// <summary>
    /// batchSize goes to the repository query, which decides how many rows come back. The returned
    /// number is result.Data from the server reply, not the count of rows sent.
    /// </summary>
    public async Task<int> UploadUnsyncedLessonsAsync(int batchSize = 20, CancellationToken ct = default)
    {
        var entities = await _repo.GetPendingUploadLessonListAsync(batchSize, ct);

        if (entities.Count == 0) return 0; // không có dữ liệu cần upload

        var result = await _client.PostAsync<int>("api/upsyncs/lessons", entities, ct);

        // On failure nothing is stamped or saved, so the loaded rows stay unmarked locally.
        if (!result.Success)
        {
            return 0; // upload thất bại
        }

        
        // Đánh dấu đã upload
        foreach (var e in entities)
            e.UploadedAt = DateTime.UtcNow;



        // The stamps reach storage only through this save. If it throws after a successful post,
        // the server already holds the batch while the local rows stay unstamped.
        await _repo.SaveChangesAsync(ct);

        return result.Data;
    }

    public async Task<int> UploadUnsyncedLessonItemsAsync(int batchSize = 20, CancellationToken ct = default)
    {
        var entities = await _repo.GetPendingUploadLessonItemListAsync(batchSize, ct);

        if (entities.Count == 0) return 0; // không có dữ liệu cần upload

        var result = await _client.PostAsync<int>("api/upsyncs/lessonitems", entities, ct);

        if (!result.Success)
        {
            return 0; // upload thất bại
        }

        // Đánh dấu đã upload
        foreach (var e in entities)
            e.UploadedAt = DateTime.UtcNow;

        await _repo.SaveChangesAsync(ct);

        return result.Data;
    }

    public async Task<int> UploadUnsyncedTranslationsAsync(int batchSize = 20, CancellationToken ct = default)
    {
        var entities = await _repo.GetPendingUploadTranslationListAsync(batchSize, ct);

        if (entities.Count == 0) return 0; // không có dữ liệu cần upload

        var result = await _client.PostAsync<int>("api/upsyncs/translations", entities, ct);

        if (!result.Success)
        {
            return 0; // upload thất bại
        }



        // Đánh dấu đã upload
        foreach (var e in entities)
            e.UploadedAt = DateTime.UtcNow;

        await _repo.SaveChangesAsync(ct);

        return result.Data;
    }

    public async Task<int> UploadUnsyncedWordsAsync(int batchSize = 20, CancellationToken ct = default)
    {
        var entities = await _repo.GetPendingUploadWordListAsync(batchSize, ct);

        if (entities.Count == 0) return 0; // không có dữ liệu cần upload

        var result = await _client.PostAsync<int>("api/upsyncs/words", entities, ct);

        if (!result.Success)
        {
            return 0; // upload thất bại
        }

        // Đánh dấu đã upload
        foreach (var e in entities)
            e.UploadedAt = DateTime.UtcNow;

        await _repo.SaveChangesAsync(ct);

        return result.Data;
    }

    
}
