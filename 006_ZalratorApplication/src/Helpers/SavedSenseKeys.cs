/*
 * Joins the sentence item uid, lexeme key and sense key with '|' into one dedup string.
 */
namespace Zalrator.Application.Helpers;

public static class SavedSenseKeys
{
    public static string DedupKey(
        string sentenceLessonItemUid,
        string lexemeKey,
        string senseKey)
        => $"{sentenceLessonItemUid}|{lexemeKey}|{senseKey}";
}
