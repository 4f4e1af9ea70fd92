using Zalrator.Contracts.Shared;
using System.Threading;
using System.Threading.Tasks;


namespace RenraVel.Services.Remote
{
    /// <summary>
    /// Extra translator calls to the server.
    /// </summary>
    public interface ITranslatorExtrasClient
    {
        /// <summary>
        /// Returns the detected language, or null when detection gives none.
        /// </summary>
        Task<string?> DetectAsync(string text, CancellationToken ct = default);

        /// <summary>
        /// 서버의 POST /api/Translator/lookup 을 호출해 DictEntry를 반환.
        /// - 딕셔너리 캐시가 없으면 서버에서 Google + GPT 처리 후,
        ///   {langTarget}_Dictionary 및 GlobalCache(옵션)에 저장하고 결과를 반환.
        /// - forceRefresh=true면 캐시 무시하고 재디코드.
        /// </summary>
        Task<DictEntry?> LookupAsync(
            string surface,
            string langTarget,
            string langNative,
            string? lessonItemUid = null,
            bool forceRefresh = false,
            CancellationToken ct = default);
    }
}
