/*
 * Strips characters the platform forbids in file names and appends the extension, falling back to
 * "file" when nothing remains.
 */
namespace Zalrator.Data.Helpers;

public static class FileNameHelper
{
    public static string Sanitize(string? name, string extension)
    {
        var clean = new string((name ?? string.Empty).Where(ch => !Path.GetInvalidFileNameChars().Contains(ch)).ToArray());
        return string.IsNullOrWhiteSpace(clean) ? $"file{extension}" : $"{clean}{extension}";
    }
}
