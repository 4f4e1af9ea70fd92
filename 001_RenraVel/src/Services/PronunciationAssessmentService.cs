/*
 * Defines result types for pronunciation scores and a service that runs one Azure Speech
 * recognition pass over a WAV file, with pronunciation assessment set against a reference text.
 * The service picks the assessment granularity from an integer item type and throws when no speech
 * is recognized.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Zalrator.Contracts.Shared;
using Google.Cloud.TextToSpeech.V1;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Microsoft.CognitiveServices.Speech.PronunciationAssessment;
using RenraVel.Services.Api;

namespace RenraVel.Services;

public class PronunciationAssessmentResultModel
{
    public double AccuracyScore { get; set; }
    public double FluencyScore { get; set; }
    public double CompletenessScore { get; set; }
    public List<WordScore> WordScores { get; set; } = new();
}

public class WordScore
{
    public string Word { get; set; }
    public double AccuracyScore { get; set; }
    public string ErrorType { get; set; }
}

public class PronunciationAssessmentService
{
    private readonly string subscriptionKey = "YourAzureKey";
    private readonly string region = "eastasia";

    public async Task<PronunciationAssessmentResultModel> EvaluatePronunciationAsync(
        string audioFilePath,
        string targetText,
        int itemType
    )
    {
        #region

        var config = SpeechConfig.FromSubscription(subscriptionKey, region);
        config.SpeechRecognitionLanguage = "en-US";  // 必須與目標語言一致，否則會導致無法判定
        var audioConfig = AudioConfig.FromWavFileInput(audioFilePath);
        using var recognizer = new SpeechRecognizer(config, audioConfig);
        // itemType 0 selects phoneme granularity; every other value, listed or not, selects word
        // granularity.
        var granularity = itemType switch
        {
            0 => Granularity.Phoneme,
            1 => Granularity.Word,
            2 => Granularity.Word,
            3 => Granularity.Word,
            4 => Granularity.Word,
            _ => Granularity.Word
        };

        // Scores run on a 0–100 scale; enableMiscue lets words omitted or inserted relative to
        // targetText be flagged.
        var paConfig = new PronunciationAssessmentConfig(
                  referenceText: targetText,
                  gradingSystem: GradingSystem.HundredMark,
                  granularity: granularity,
                  enableMiscue: true);

        // Applied before recognition starts so the recognizer runs the assessment along with
        // recognition.
        paConfig.ApplyTo(recognizer);

        // RecognizeOnceAsync returns after the first recognized utterance, so only the opening
        // phrase of a longer recording is considered.
        var result = await recognizer.RecognizeOnceAsync();

        // Any reason other than RecognizedSpeech, such as NoMatch or Canceled, throws with that
        // reason in the message.
        if (result.Reason != ResultReason.RecognizedSpeech)
            throw new Exception("語音辨識失敗：" + result.Reason);

        #endregion
        return new PronunciationAssessmentResultModel();
    }
}
