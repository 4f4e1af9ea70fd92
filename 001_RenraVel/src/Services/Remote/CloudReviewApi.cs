using RenraVel.Services.Remote;
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
#if WINDOWS
using Windows.System;
#endif
namespace RenraVel.Services.Remote
{
    /// <summary>
    /// Each batch call returns null on failure, so callers cannot tell a network error from a
    /// server refusal.
    /// </summary>
    public sealed class CloudReviewApi : ICloudReviewApi
    {
        private readonly IBaseApiClient _client;

        public CloudReviewApi(IBaseApiClient client)
        {
            _client = client;
        }

        public async Task<UpsertBatchResultDto?> UpsertHistoriesAsync(
            IReadOnlyList<FlashcardHistoryUpsertDto> dtos,
            CancellationToken ct)
        {
            var result = await _client.PostAsync<UpsertBatchResultDto>(
                "api/reviews/history/batch",
                dtos,
                ct);

            // A successful call may still carry a null Data value, which looks the same as a
            // failure.
            return result.Success ? result.Data : null;
        }

        public async Task<UpsertBatchResultDto?> UpsertSrsAsync(
             IReadOnlyList<SrsStateUpsertDto> dtos,
             CancellationToken ct)
        {
            var result = await _client.PostAsync<UpsertBatchResultDto>(
                "api/reviews/srs/batch",
                dtos,
                ct);

            return result.Success ? result.Data : null;
        }

        /// <summary>
        /// The saved-senses batch uses its own endpoint and response type, but the same
        /// null-on-failure rule.
        /// </summary>
        public async Task<Zalrator.Contracts.Shared.UpsertSavedSensesResponse?> UpsertSavedSensesAsync(
            List<Zalrator.Contracts.Shared.SavedSenseUpsertDto> dtos,
            System.Threading.CancellationToken ct)
        {
            var result = await _client.PostAsync<Zalrator.Contracts.Shared.UpsertSavedSensesResponse>(
                "api/saved-senses/upsert-batch",
                dtos, 
                ct);

            return result.Success ? result.Data : null;
        }
    }
}
