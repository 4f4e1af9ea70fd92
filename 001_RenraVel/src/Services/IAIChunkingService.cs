/*
 * Contract that turns raw lesson text into LessonItem objects for a lesson in given target and
 * native languages. Model, speaker voices, part size, concurrency and per-request timeout are
 * tunable through defaulted parameters.
 */
using System.Collections.ObjectModel;
using Zalrator.Domain.Entities;
using RenraVel.Repositories;
using RenraVel.ViewModels;

namespace RenraVel.Services;

public interface IAIChunkingService
{
    Task<List<LessonItem>> AnalyzeAndCreateLessonItemsV2Async(
        string lessonUid,
        string langTarget,
        string langNative,
        string contextRaw,
        LessonType lessonType,
        string model = "gpt-4o-mini",
        ObservableCollection<SpeakerVoiceOption> Speakers = null,
        int maxCharsPerPart = 4000,
        int maxConcurrency = 2,
        int requestTimeoutMinutes = 8,
        System.Threading.CancellationToken ct = default);
}
