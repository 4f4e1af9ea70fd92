/// <summary>課程項目類型</summary>
public enum LessonItemType
{
    /// <summary>
    /// None is 0, and Pronunciation through Sentence number 1 to 4.
    /// </summary>
    None = 0,
    Pronunciation = 1,
    Word = 2,
    Phrase = 3,
    Sentence = 4,
}
