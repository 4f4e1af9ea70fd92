// Part of the server stand-in: pronunciation assessment, standing in for Azure
// Speech's. Its plain scoring comes from the recording and the reference text: the 16-bit PCM WAV is
// cut into 20 ms frames, a frame with sound is one whose mean level is above a floor, and the
// reference words share the recording in proportion to their letters; a word's accuracy is the
// share of its frames with sound, the score their mean. RawJson has Azure's shape as the app reads it
// (NBest[0].Words[].Syllables[].{Grapheme, PronunciationAssessment.AccuracyScore}).
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ZalratorApi;

public static partial class PronunciationRoutes
{
    public static void MapPronunciationRoutes(this WebApplication app)
    {
        app.MapPost("/api/pronunciation/assess", async (HttpRequest http) =>
        {
            if (!http.HasFormContentType)
                return ApiHost.Error("multipart/form-data with Audio and ReferenceText is needed.");
            var form = await http.ReadFormAsync();
            var reference = form["ReferenceText"].ToString();
            var audio = form.Files["Audio"];
            var words = Words().Matches(reference).Select(m => m.Value).ToList();
            if (audio == null || words.Count == 0)
                return ApiHost.Error("Audio and ReferenceText are needed.");

            using var buffer = new MemoryStream();
            await audio.CopyToAsync(buffer);
            var voiced = VoicedFrames(buffer.ToArray());
            if (voiced == null)
                return ApiHost.Error("Audio is not a 16-bit PCM WAV.");

            // Each word's frames, by its share of the letters.
            var letters = words.Sum(w => w.Length);
            var scored = new List<(string Word, double Score)>();
            int at = 0;
            for (int i = 0; i < words.Count; i++)
            {
                int end = i == words.Count - 1 ? voiced.Length : at + (int)Math.Round((double)voiced.Length * words[i].Length / letters);
                var span = voiced[at..Math.Max(at, end)];
                scored.Add((words[i], span.Length == 0 ? 0 : Math.Round(100.0 * span.Count(v => v) / span.Length, 1)));
                at = Math.Max(at, end);
            }
            var score = Math.Round(scored.Average(w => w.Score), 1);
            var raw = new
            {
                RecognitionStatus = "Success",
                DisplayText = reference,
                NBest = new[]
                {
                    new
                    {
                        Lexical = reference,
                        PronunciationAssessment = new { AccuracyScore = score, PronScore = score },
                        Words = scored.Select(w => new
                        {
                            Word = w.Word,
                            PronunciationAssessment = new { AccuracyScore = w.Score },
                            Syllables = new[] { new { Grapheme = w.Word, PronunciationAssessment = new { AccuracyScore = w.Score } } },
                        }),
                    },
                },
            };
            return Results.Ok(new { PronunciationScore = score, RawJson = JsonSerializer.Serialize(raw) });
        }).RequireAuthorization();
    }

    /// <summary>Frames of 20 ms, true where the mean level is above the floor; null when the bytes are no 16-bit PCM WAV.</summary>
    private static bool[] VoicedFrames(byte[] wav)
    {
        if (wav.Length < 44 || wav[0] != 'R' || wav[8] != 'W' || BitConverter.ToInt16(wav, 34) != 16)
            return null;
        int rate = BitConverter.ToInt32(wav, 24), channels = BitConverter.ToInt16(wav, 22);
        // The data chunk follows the chunks before it.
        int pos = 12;
        while (pos + 8 <= wav.Length && System.Text.Encoding.ASCII.GetString(wav, pos, 4) != "data")
            pos += 8 + BitConverter.ToInt32(wav, pos + 4);
        if (pos + 8 > wav.Length)
            return null;
        int start = pos + 8, length = Math.Min(BitConverter.ToInt32(wav, pos + 4), wav.Length - start);
        int frame = Math.Max(1, rate / 50) * channels * 2;
        var frames = new bool[length / frame];
        for (int f = 0; f < frames.Length; f++)
        {
            long sum = 0;
            for (int i = start + f * frame; i < start + (f + 1) * frame; i += 2)
                sum += Math.Abs((int)BitConverter.ToInt16(wav, i));
            frames[f] = sum / (frame / 2) > 500;
        }
        return frames;
    }

    [GeneratedRegex(@"[\p{L}\p{N}']+")]
    private static partial Regex Words();
}
