/// <summary>課程類型</summary>
public enum LessonType
{
    None = 0,
    Pronunciation = 1,
    Dialogue = 2,
    Article = 3,
    /// <summary>
    /// Numbers skip: video types are 6 to 8, Course 9, Letter to Phonics 21 to 23.
    /// </summary>
    VideoLearnWay = 6,
    VideoExplain = 7,
    Video = 8,
    Course = 9,
    Letter = 21,
    Phoneme = 22,
    Phonics = 23,
}
