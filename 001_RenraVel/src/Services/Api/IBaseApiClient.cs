/*
 * Defines the shared HTTP client contract that the typed API clients build on. Each verb call
 * returns a ServiceResult that wraps the deserialized body, and SendRawAsync returns the bare
 * HttpResponseMessage for callers that need headers or streaming. AccessToken is the only mutable
 * state on the contract.
 */
using Zalrator.Contracts.Shared;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Api
{
    public interface IBaseApiClient
    {
        Task<ServiceResult<T>> GetAsync<T>(string uri, CancellationToken ct = default);
        Task<ServiceResult<T>> PostAsync<T>(string uri, object? data = null, CancellationToken ct = default);
        Task<ServiceResult<T>> PostNoRetryAsync<T>(string uri, object? data = null, CancellationToken ct = default);
        Task<ServiceResult<T>> PostAsync<T>(string uri, CancellationToken ct = default);
        Task<ServiceResult<T>> PutAsync<T>(string uri, object data, CancellationToken ct = default);
        Task<ServiceResult<T>> PatchAsync<T>(string uri, object data, CancellationToken ct = default);
        Task<ServiceResult<T>> DeleteAsync<T>(string uri, CancellationToken ct = default);
        Task<ServiceResult<byte[]>> GetBytesAsync(string uri, CancellationToken ct = default);
        /// <summary>
        /// Returns the response unwrapped, so status handling and disposal are left to the caller.
        /// </summary>
        Task<HttpResponseMessage> SendRawAsync(HttpRequestMessage request, HttpCompletionOption option, CancellationToken ct = default);
        string? AccessToken { get; set; }
    }
}
