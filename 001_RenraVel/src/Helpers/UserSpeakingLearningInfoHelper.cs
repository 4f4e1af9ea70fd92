/*
 * Sends a user's language and speaking IDs to the server as a signed upsert, and reduces the
 * service reply to a success flag with an optional error text.
 */
using System;
using System.Security.Cryptography;

using System.Text.Json;
using System.Threading.Tasks;
using Zalrator.Application.Common.Models;
using RenraVel.Infrastructure;
using RenraVel.Services;

namespace RenraVel.Helpers
{
    public class UserSpeakingLearningInfoHelper
    {
        private readonly AuthHelper _authhHelper;
        private readonly IUserSpeakingLearningInfoServices _api;

        public UserSpeakingLearningInfoHelper(AuthHelper AuthHelper, IUserSpeakingLearningInfoServices api)
        {
            _authhHelper = AuthHelper;
            _api = api;
        }

        public async Task<(bool ok, string error)> UpsertAsync(int languageId, int speakingId)
        {
            // The signing call is made on the AuthHelper type. Its four results go to the service
            // in the order body, signature, timestamp, session token.
            var (body, signature, timestamp, sessionToken) =
                await AuthHelper.BuildSignedRequestAsync(new UserSpeakingLearningInfoDto
                {
                   LanguageId= languageId,
                   SpeakingId=speakingId
                });

            var result = await _api.UpsertInfoAsync(body, signature, timestamp, sessionToken);

            // On success the error is null. On failure the service's error text, which may itself
            // be null, is passed on.
            return result.success
                ? (true, null)
                : (false, result.error);
        }
    }
}
