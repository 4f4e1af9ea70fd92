/*
 * Copies an existing MP3 file into a Downloads folder under the current user's profile directory
 * and returns the path it was written to. The public method validates both arguments and makes
 * sure the name ends in .mp3, then hands off to the copy helper. The helper creates the folder
 * when needed, replaces any file of the same name, and returns an already completed task.
 */
namespace RenraVel.Services;

public static class DownloadsSaver {
    public static Task<string> SaveMp3ToDownloadsAsync(
        string sourcePath,
        string destFileName,
        CancellationToken ct = default) {
        // Checks run in this order: blank source path, missing source file, blank destination
        // name. Each one throws before any folder is created or any file is copied.
        if (string.IsNullOrWhiteSpace(sourcePath))
            throw new ArgumentException("sourcePath");
        if (!File.Exists(sourcePath))
            throw new FileNotFoundException(sourcePath);
        if (string.IsNullOrWhiteSpace(destFileName))
            throw new ArgumentException("destFileName");
        // The extension is added only when it is missing, compared without regard to case, so
        // "song" becomes "song.mp3" while "Song.MP3" stays as it is.
        if (!destFileName.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
            destFileName += ".mp3";

        return SaveMp3_WindowsAsync(sourcePath, destFileName, ct);
    }

    // ---------- 重名自動加序號 ----------
    static string GetUniquePath(string path) {
        // A free path comes back unchanged. Otherwise the loop tries "name (1).ext", "name
        // (2).ext" and so on in the same folder until one does not exist, so song.mp3 with song
        // (1).mp3 already present gives song (2).mp3.
        if (!File.Exists(path)) return path;
        var dir = Path.GetDirectoryName(path)!;
        var name = Path.GetFileNameWithoutExtension(path);
        var ext = Path.GetExtension(path);
        int i = 1;
        while (true) {
            var candidate = Path.Combine(dir, $"{name} ({i}){ext}");
            if (!File.Exists(candidate)) return candidate;
            i++;
        }
    }

    // ---------- Windows：C:\Users\<confidential>\Downloads ----------
    static Task<string> SaveMp3_WindowsAsync(
        string sourcePath, string destFileName, CancellationToken ct) {
        // C:\Users\<confidential>\Downloads
        var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var downloadsFolder = Path.Combine(profile, "Downloads");
        // CreateDirectory does nothing when the folder already exists, so the copy below has a
        // target folder either way.
        Directory.CreateDirectory(downloadsFolder);

        var destPath = Path.Combine(downloadsFolder, destFileName);
        // overwrite: true replaces an existing file of the same name in Downloads instead of
        // throwing.
        File.Copy(sourcePath, destPath, overwrite: true);
        return Task.FromResult(destPath);
    }
}
