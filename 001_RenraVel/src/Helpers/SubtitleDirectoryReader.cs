/*
 * Loads subtitle cues for a video from "<videoId>.raw.vtt" in a subtitles folder under app data,
 * or in the directory the caller passes. The name is cleaned of invalid file-name characters, and
 * parsing is left to VttLoader.
 */
using Zalrator.Contracts.Shared;
using Microsoft.Maui.Storage;

namespace RenraVel.Helpers;

public static class SubtitleDirectoryReader
{
    /// <summary>加载课程指定的字幕文件（原始/文本字幕）。</summary>
    public static async Task<List<Cue2>> LoadLessonCuesAsync(
        string videoId,
        string? baseDir = null,
        CancellationToken ct = default)
    {
        var dir = baseDir ?? Path.Combine(FileSystem.AppDataDirectory, "subtitles");
        // The directory is created first so a fresh install has the folder in place.
        Directory.CreateDirectory(dir);

        var safeName = Sanitize(videoId + ".raw.vtt");
        var file = Path.Combine(dir, safeName);

        var cues = await VttLoader.LoadFromFileAsync(file, ct);
        return cues;
    }

    public static string Sanitize(string name)
    {
        var ch = Path.GetInvalidFileNameChars();
        var safe = new string(name.Where(c => !ch.Contains(c)).ToArray());
        // If nothing usable remains after removing invalid characters, the fixed name "file.vtt"
        // is used.
        return string.IsNullOrWhiteSpace(safe) ? "file.vtt" : safe;
    }
}
