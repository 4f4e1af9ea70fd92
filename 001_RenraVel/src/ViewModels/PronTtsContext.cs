namespace RenraVel.ViewModels;

/// <summary>Lesson, TTS provider and target voice used for pronunciation playback.</summary>
public sealed record PronTtsContext(string LessonUid, string TtsProvider, string TargetVoice);
