/*
 * Uploads a recorded WAV file and its reference text to the remote pronunciation endpoint as
 * multipart form data, and returns the parsed score. Unlike the other clients, it goes through the
 * base client's raw send and reads the body itself. It throws on a missing file or a non-success
 * status instead of returning a fallback.
 */
using RenraVel.Services.Api;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace RenraVel.Services.Remote;

public sealed class PronunciationApiClient : IPronunciationApiClient
{
    private readonly IBaseApiClient _client;
    public PronunciationApiClient(IBaseApiClient client) =>
        _client = client;


    public async Task<PronunciationAssessResultDto> AssessAsync(
    string lessonUid,
    string wavPath,
    string language,
    string referenceText,
    CancellationToken ct)
    {
        if (!File.Exists(wavPath))
            throw new FileNotFoundException("WAV file not found.", wavPath);

        // The whole file is read into memory before the form is built.
        var bytes = await File.ReadAllBytesAsync(wavPath, ct);
        using var form = new MultipartFormDataContent();

        // Model, provider, grading system and granularity are fixed values. Only the lesson uid,
        // language, reference text and audio come from the caller.
        form.Add(new StringContent("pa", System.Text.Encoding.UTF8), "Model");
        form.Add(new StringContent("Azure", System.Text.Encoding.UTF8), "Provider");
        form.Add(new StringContent(lessonUid, System.Text.Encoding.UTF8), "LessonUid");

        form.Add(new StringContent(language), "Language");
        form.Add(new StringContent(referenceText), "ReferenceText");

        form.Add(new StringContent("HundredMark"), "GradingSystem");
        form.Add(new StringContent("Phoneme"), "Granularity");
        var fileContent = new ByteArrayContent(bytes);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("audio/wav");
        form.Add(fileContent, "Audio", Path.GetFileName(wavPath));

        var req = new HttpRequestMessage(HttpMethod.Post, "api/pronunciation/assess")
        {
            Content = form
        };

        using var res = await _client.SendRawAsync(req, HttpCompletionOption.ResponseContentRead, ct);
        var raw = await res.Content.ReadAsStringAsync(ct);

        // The exception message carries the status code, the reason and the raw body, so the
        // server's explanation reaches the caller.
        if (!res.IsSuccessStatusCode)
            throw new InvalidOperationException($"Pronunciation assess failed: {(int)res.StatusCode} {res.ReasonPhrase}\n{raw}");

        // Case-insensitive matching lets camelCase JSON names fill the PascalCase properties.
        return JsonSerializer.Deserialize<PronunciationAssessResultDto>(raw, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        })!;
    }



}

/// <summary>
/// Holds the deserialized score. RawJson stays "" unless the response JSON itself contains a
/// RawJson property.
/// </summary>
public sealed class PronunciationAssessResultDto
{
    public double PronunciationScore { get; set; }
    public string RawJson { get; set; } = "";
}
