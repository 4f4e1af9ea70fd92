/*
 * Posts one AI usage record to the server's direct-record endpoint.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
namespace RenraVel.Services.Remote
{
    public sealed class UsageApiClient : IUsageLogApiClient
    {
        private readonly IBaseApiClient _client;
        private readonly IAiUsageLogRepository _repo;

        public UsageApiClient(IBaseApiClient client, IAiUsageLogRepository repo)
        {
            _client = client;
            _repo = repo;
        }

        /// <summary>
        /// The client's task is returned without awaiting, so its ServiceResult and any exception
        /// reach the caller unchanged.
        /// </summary>
        public Task<ServiceResult<bool>> ReportAsync(AiDirectUsageLogDto dto, CancellationToken ct = default)
        {
            return _client.PostAsync<bool>("/api/usage/record-direct", dto, ct);
        }
    }
}
