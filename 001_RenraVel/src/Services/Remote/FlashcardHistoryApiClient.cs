/*
 * Fetches flashcard history rows that changed on the server, optionally since a given time, and
 * returns an empty list when the request fails.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Microsoft.Extensions.Logging;
using RenraVel.Services.Api; // 인터페이스 네임스페이스
namespace RenraVel.Services.Remote
{
    public class FlashcardHistoryApiClient : IFlashcardHistoryApiClient
    {
        private readonly IBaseApiClient _client;

        public FlashcardHistoryApiClient(IBaseApiClient client)
        {
            _client = client;
        }

        public async Task<List<FlashcardHistory>> GetChangedListAsync(DateTime? since, CancellationToken ct = default)
        {
            var path = "api/flashcardhistories/changes";
            if (since.HasValue)
            {
                // 타임존 보정
                var sinceUtc = DateTime.SpecifyKind(since.Value, DateTimeKind.Utc);
                // SpecifyKind only relabels the value as UTC without converting it, so its clock
                // value is sent unchanged in round-trip "o" format, escaped for the query.
                path += $"?since={Uri.EscapeDataString(sinceUtc.ToString("o"))}";
            }

            var result = await _client.GetAsync<List<FlashcardHistory>>(path, ct);

            return result.Success ? result.Data : new();
        }
    }
}
