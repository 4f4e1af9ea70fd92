/*
 * Builds .wav cache paths from an id. Lesson files go in a TTSCache subfolder that is created when
 * needed, and item files go directly in the cache directory.
 */
using System.IO;

namespace RenraVel.Helpers;

public static class CachePathHelper
{
    public static string GetLessonAudioPath(string lessonId)
    {
        string fileName = $"lesson_{lessonId}.wav";
        var folder = Path.Combine(FileSystem.CacheDirectory, "TTSCache");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, fileName);
    }

    public static string GetItemAudioPath(string itemUid)
    {
        string fileName = $"item_{itemUid}.wav";
        return Path.Combine(FileSystem.CacheDirectory, fileName);
    }
}
