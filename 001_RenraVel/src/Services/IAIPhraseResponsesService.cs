/*
 * Contract for drawing LessonItem phrases from a lesson's sentence items for an owner and a user
 * in a target/native language pair. Both methods take a desired count, a minimum count across
 * sentences (default 1), a temperature of 0.2 and an optional timeout. They differ in their
 * default model and in how exclusions are passed.
 */
using System.Text.Json;
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface IAIPhraseResponsesService
    {
        /// <summary>
        /// Here excludePhrases is optional and may be null. The round-based method instead requires
        /// a HashSet that the caller creates and owns.
        /// </summary>
        Task<List<LessonItem>> ExtractLessonPhrasesAsync(
            string lessonUid,
            List<LessonItem> sentenceItems,     // 원본 문장들
            string langTarget,                  // "en"/"ja"/...
            string langNative,                  // "ko"/"en"/...
            int desiredCount,                   // 최종적으로 원하는 문장 개수
            string ownerId,
            string userId,
            IEnumerable<string>? excludePhrases = null, // 제외할 문장 목록
            int minCountAcrossSentences = 1,
            string model = "gpt-4o-mini",
            double temperature = 0.2,
            TimeSpan? timeout = null,
            CancellationToken ct = default);

        /// <summary>
        /// 필요한 개수만큼 채워질 때까지 재시도(최대 maxRounds) 하며 생성.
        /// 매 라운드 중복을 제거하고, moreNeeded만큼 추가
        /// </summary>
        Task<List<LessonItem>> GeneratePhrasesUntilAsync(
            string lessonUid,
            List<LessonItem> sentenceItems,
            string langTarget,
            string langNative,
            int desiredCount,
            string ownerId,
            string userId,
            HashSet<string> excludePhrases,
            int maxRounds = 3,
            int minCountAcrossSentences = 1,
            string model = "gpt-4o",
            double temperature = 0.2,
            TimeSpan? timeout = null,
            CancellationToken ct = default);


    }

}
