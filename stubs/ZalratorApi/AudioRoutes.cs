// Part of the server stand-in: an audio file on the web, for the audio library's "fetch by URL"
// (AudioManagerService.DownloadAudioFileHTTPAsync). The app
// fetches the URL with a plain HttpClient, so the route is open. GET /audio/{words}.mp3 speaks the
// file's name (its words joined by '-' or '_') with espeak-ng into a real MP3 (WAV without lame).
using System.Text.RegularExpressions;

namespace ZalratorApi;

public static partial class TtsRoutes
{
    public static void MapAudioRoutes(this WebApplication app)
    {
        var folder = Path.Combine(app.Environment.ContentRootPath, app.Configuration["Tts:Folder"] ?? "tts-files", "audio");
        Directory.CreateDirectory(folder);

        app.MapGet("/audio/{name}", async (string name) =>
        {
            var stem = Path.GetFileNameWithoutExtension(name);
            if (!AudioName().IsMatch(stem))
                return ApiHost.Error("No such audio.", StatusCodes.Status404NotFound);
            var words = stem.Replace('-', ' ').Replace('_', ' ');
            var file = Directory.GetFiles(folder, stem + ".*").FirstOrDefault()
                ?? await SpeakAsync($"<speak>{words}</speak>", "en", Path.Combine(folder, stem));
            return Results.File(file, ContentType(file));
        });
    }

    [GeneratedRegex(@"^[A-Za-z0-9]+([-_][A-Za-z0-9]+)*$")]
    private static partial Regex AudioName();
}
