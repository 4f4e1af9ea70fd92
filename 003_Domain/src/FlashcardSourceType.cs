/// <summary>字卡來源</summary>
public enum FlashcardSourceType
{
    /// <summary>
    /// ThisLesson is 0, the default value when no source is set.
    /// </summary>
    ThisLesson = 0,
    MyLearningBook = 1,
}
