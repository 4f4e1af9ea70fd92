/*
 * Calls the server for language detection and dictionary lookups. Detection turns failures into an
 * empty string and normalizes the returned code through LangHelper. Lookup rejects long input
 * locally and throws on any server failure.
 */
using Zalrator.Application.Helpers;
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Remote
{
    public sealed class TranslatorExtrasClient : ITranslatorExtrasClient
    {
        private readonly IBaseApiClient _client;

        public TranslatorExtrasClient(IBaseApiClient api)
        {
            _client = api;
        }

        public async Task<string> DetectAsync(string text, CancellationToken ct = default)
        {
            var body = new DetectRequest { Text = text };
            var result = await _client.PostAsync<DetectResponse>("api/translate/detect", body, ct);

            // A success with no body counts as a failure too, and neither case throws.
            if (!result.Success || result.Data == null)
                return "";

            return LangHelper.NormalizeLang(result.Data.Language);
        }

        public async Task<DictEntry?> LookupAsync(
            string surface,
            string langTarget,  // "en"
            string langNative,  // "ko"
            string? lessonItemUid = null,
            bool forceRefresh = false,
            CancellationToken ct = default)
        {
            // 데이터 검증: 30자 초과 시 실행하지 않음
            if (surface.Length > 30)
                return null;

            // A null return only comes from the length check above, e.g. a 31-character surface; a
            // null surface throws NullReferenceException at that check.
            var body = new LookupRequest
            {
                Surface = surface,
                LangTarget = langTarget,
                LangNative = langNative,
                LessonItemUid = lessonItemUid,
                ForceRefresh = forceRefresh
            };

            // 서버의 /api/lookup 엔드포인트와 통신
            var result = await _client.PostAsync<DictEntry>("api/lookup", body, ct);

            // Failures throw InvalidOperationException with the server message, or "Lookup failed"
            // when the message is null.
            if (!result.Success || result.Data == null)
                throw new InvalidOperationException(result.Message ?? "Lookup failed");

            return result.Data;
        }
    }
}
