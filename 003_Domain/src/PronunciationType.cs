/// <summary>發音課程類型</summary>
public enum PronunciationType
{
    /// <summary>
    /// These are 1 to 3 here, while LessonType uses 21 to 23 for them.
    /// </summary>
    None = 0,
    Letter = 1,
    Phoneme = 2,
    Phonics = 3,
}
