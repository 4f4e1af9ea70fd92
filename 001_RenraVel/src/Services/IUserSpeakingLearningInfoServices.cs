/*
 * Refit client for the upsert endpoint: the signed string goes as the POST body, and the
 * signature, timestamp and session token go as headers.
 */
using Zalrator.Application.Common.Models;
using Refit;


namespace RenraVel.Services
{
    public interface IUserSpeakingLearningInfoServices
    {
        [Post("/api/UserSpeakingLearningInfo/upsert")]
        Task<(bool success, string? error)> UpsertInfoAsync(
           [Body] string body,
            [Header("X-Signature")] string signatureHex,
            [Header("X-Timestamp")] string timestampUnix,
            [Header("X-SessionToken")] string sessionToken);
    }
}
