using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using RenraVel.Models;

namespace RenraVel.Helpers
{
    /// <summary>
    /// Builds signed requests: the body is sent as serialized JSON, with the session token, the
    /// Unix time and an HMAC-SHA256 signature (hex) over "timestamp.body" keyed by that token, so
    /// the server, which issued the token, can check both.
    /// </summary>
    public class AuthHelper
    {
        public static Task<(string body, string signature, string timestamp, string sessionToken)> BuildSignedRequestAsync<T>(T payload)
        {
            var body = JsonSerializer.Serialize(payload, Zalrator.Contracts.Shared.JsonOptions.Web);
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var sessionToken = UserSession.Instance.AccessToken ?? "";

            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(sessionToken));
            var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes($"{timestamp}.{body}"));
            var signature = Convert.ToHexString(hash).ToLowerInvariant();

            return Task.FromResult((body, signature, timestamp, sessionToken));
        }
    }
}
