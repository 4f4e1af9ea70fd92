/*
 * Requests the word lexemes the server changed after an optional timestamp. Omitting the timestamp
 * fetches them all, and any failed call yields an empty list.
 */
using Zalrator.Domain.Entities;
using RenraVel.Services.Api;

namespace RenraVel.Services.Remote
{
    public class WordLexemeApiClient : IWordLexemeApiClient
    {
        private readonly IBaseApiClient _client;

        public WordLexemeApiClient(IBaseApiClient client)
        {
            _client = client;
        }

        /// <summary>
        /// 取得指定時間之後異動的 word lexemes（全部語言）
        /// 如果 since = null，會回傳全部
        /// </summary>
        public async Task<List<WordLexeme>> GetChangedListAsync(
            DateTime? since,
            CancellationToken ct = default) {
            // The kind is only relabeled as UTC with no clock conversion, so a local time passed
            // in would be sent unchanged, marked as UTC.
            DateTime since_utc = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
            string path = "api/wordlexemes/changes";

            // 加 query string
            if (since.HasValue) {
                // With no since value the query is left off entirely, so the server receives no
                // date filter.
                path += $"?since={Uri.EscapeDataString(since_utc.ToString("o"))}";
            }

            var result = await _client.GetAsync<List<WordLexeme>>(path, ct);
            // Callers cannot tell a failed request from an empty change set, because both return
            // an empty list.
            return result.Success ? result.Data! : [];
        }
    }
}
