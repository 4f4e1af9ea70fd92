// Part of the server stand-in: the YouTube subtitle import. The real server
// fetches a video's subtitles from YouTube; the stand-in can't reach YouTube and reads them from
// "{YouTube:Folder}/{videoId}.vtt" (a WebVTT file) instead. The reply is bare JSON: the cues' text
// as the article, the title from the header line ("WEBVTT - Title", else the video id) and the
// duration from the last cue's end. A video with no file answers Success = false.
using System.Globalization;
using System.Text.RegularExpressions;
using Zalrator.Contracts.Shared;

namespace ZalratorApi;

public static partial class YouTubeRoutes
{
    public static void MapYouTubeRoutes(this WebApplication app)
    {
        var folder = Path.Combine(app.Environment.ContentRootPath, app.Configuration["YouTube:Folder"] ?? "youtube-subtitles");

        app.MapPost("/api/youtube/import", (SubtitleImportRequest req, HttpRequest http) =>
        {
            var videoId = (req.VideoId ?? "").Trim();
            var path = Path.Combine(folder, videoId + ".vtt");
            if (!VideoId().IsMatch(videoId) || !File.Exists(path))
                return Results.Ok(new SubtitleImportResult(false, videoId, LessonUid: req.LessonUid));

            var (title, cues, end) = Read(File.ReadAllLines(path));
            return Results.Ok(new SubtitleImportResult(true, videoId, title ?? videoId,
                end.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture), req.Lang, cues.Count, false, req.LessonUid)
            {
                VttPath = $"{http.Scheme}://{http.Host}/api/youtube/vtt/{videoId}.vtt",
                Article = string.Join(" ", cues),
            });
        }).RequireAuthorization();

        // The subtitle file itself, where VttPath points (the video pane's ↻ keeps it).
        app.MapGet("/api/youtube/vtt/{videoId}.vtt", (string videoId) =>
            VideoId().IsMatch(videoId) && File.Exists(Path.Combine(folder, videoId + ".vtt"))
                ? Results.File(Path.Combine(folder, videoId + ".vtt"), "text/vtt")
                : Results.NotFound()).RequireAuthorization();
    }

    /// <summary>The header's title, the cues' text (tags removed, a line repeated by the next cue once) and the last cue's end.</summary>
    private static (string Title, List<string> Cues, TimeSpan End) Read(string[] lines)
    {
        var header = lines.FirstOrDefault() ?? "";
        var title = header.Length > 6 ? header[6..].Trim(' ', '-', '\t') : "";
        var cues = new List<string>();
        var end = TimeSpan.Zero;
        for (var i = 1; i < lines.Length; i++)
        {
            var timing = Timing().Match(lines[i]);
            if (!timing.Success)
                continue;
            var at = timing.Groups[1].Value;
            end = TimeSpan.Parse(at.Length == 9 ? "00:" + at : at, CultureInfo.InvariantCulture);
            for (i++; i < lines.Length && lines[i].Trim().Length > 0; i++)
            {
                var text = Tag().Replace(lines[i], "").Trim();
                if (text.Length > 0 && (cues.Count == 0 || cues[^1] != text))
                    cues.Add(text);
            }
        }
        return (title.Length > 0 ? title : null, cues, end);
    }

    [GeneratedRegex(@"^[\w-]{1,64}$")]
    private static partial Regex VideoId();

    [GeneratedRegex(@"-->\s*((?:\d+:)?\d{2}:\d{2}\.\d{3})")]
    private static partial Regex Timing();

    [GeneratedRegex(@"<[^>]*>")]
    private static partial Regex Tag();
}
