/*
 * Fetches word forms changed on the server after a given time by passing that time as a query
 * parameter. A failed call comes back as an empty list.
 */
using Zalrator.Domain.Entities;
using RenraVel.Services.Api;

namespace RenraVel.Services.Remote
{
    public class WordFormApiClient : IWordFormApiClient
    {
        private readonly IBaseApiClient _client;

        public WordFormApiClient(IBaseApiClient client)
        {
            _client = client;
        }

        /// <summary>
        /// 取得指定時間之後異動的 word forms（全部語言）
        /// 如果 since = null，會回傳全部
        /// </summary>
        public async Task<List<WordForm>> GetChangedListAsync(
            DateTime? since,
            CancellationToken ct = default) {
            // SpecifyKind only relabels the value as UTC and does not convert it, so callers
            // should pass a UTC time. When since is null, this value is never used.
            DateTime since_utc = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
            string path = "api/wordforms/changes";

            // 加 query string
            if (since.HasValue) {
                // The round-trip "o" format keeps full precision and ends in Z for a UTC value,
                // and escaping keeps the colons intact in the query.
                path += $"?since={Uri.EscapeDataString(since_utc.ToString("o"))}";
            }

            var result = await _client.GetAsync<List<WordForm>>(path, ct);
            // An unsuccessful response gives an empty list, the same result as having no changes.
            return result.Success ? result.Data! : [];
        }
    }
}
