/*
 * Numbering starts at 1 with Unknown at 5, so a default 0 names nothing.
 */
namespace Zalrator.Domain.Entities
{
    /// <summary>課程產出物類型</summary>
    public enum LessonArtifactType
    {
        Chunking = 1,
        Word = 2,
        Phrase = 3,
        Grammar = 4,
        Unknown = 5,
    }
}
