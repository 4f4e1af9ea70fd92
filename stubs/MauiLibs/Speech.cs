// Stands in for Microsoft.CognitiveServices.Speech (a cloud SDK): no speech service here, so recognition is canceled.
namespace Microsoft.CognitiveServices.Speech
{
    using Microsoft.CognitiveServices.Speech.Audio;

    public enum ResultReason
    {
        Canceled,
        RecognizedSpeech
    }

    public enum SpeechSynthesisOutputFormat
    {
        Audio16Khz32KBitRateMonoMp3,
        Riff16Khz16BitMonoPcm
    }

    public class SpeechConfig
    {
        private SpeechConfig() { }

        public string SpeechRecognitionLanguage { get; set; }

        /// <summary>
        /// The key and region are ignored here, while the SDK's config carries them to the speech
        /// service it connects to.
        /// </summary>
        public static SpeechConfig FromSubscription(string subscriptionKey, string region) => new();
    }

    public class SpeechRecognitionResult
    {
        internal SpeechRecognitionResult(ResultReason reason, string errorDetails)
        {
            Reason = reason;
            ErrorDetails = errorDetails;
        }

        public ResultReason Reason { get; }
        internal string ErrorDetails { get; }
    }

    /// <summary>Why a recognition was canceled.</summary>
    public class CancellationDetails
    {
        private CancellationDetails(string errorDetails) => ErrorDetails = errorDetails;

        public string ErrorDetails { get; }

        public static CancellationDetails FromResult(SpeechRecognitionResult result) => new(result.ErrorDetails);
    }

    public class SpeechRecognizer : IDisposable
    {
        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig) { }

        public Task<SpeechRecognitionResult> RecognizeOnceAsync() =>
            Task.FromResult(new SpeechRecognitionResult(ResultReason.Canceled,
                "No speech service is configured in this build, so no speech was recognized."));

        public void Dispose() { }
    }
}

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig
    {
        private AudioConfig() { }

        /// <summary>
        /// The file name is ignored and the file is never opened here, unlike the SDK, which reads
        /// its audio from that WAV file.
        /// </summary>
        public static AudioConfig FromWavFileInput(string fileName) => new();
    }
}

namespace Microsoft.CognitiveServices.Speech.PronunciationAssessment
{
    public enum GradingSystem
    {
        HundredMark
    }

    public enum Granularity
    {
        Phoneme,
        Word
    }

    public class PronunciationAssessmentConfig
    {
        public PronunciationAssessmentConfig(string referenceText, GradingSystem gradingSystem, Granularity granularity, bool enableMiscue) { }

        /// <summary>Nothing to attach to: the recognizer cancels every recognition.</summary>
        public void ApplyTo(SpeechRecognizer recognizer) { }
    }
}
