/// <summary>詞義來源</summary>
public enum SenseSourceType
{
    /// <summary>
    /// None is 0, but the entity defaults in this document set Ai (4).
    /// </summary>
    None = 0,
    Lookup = 1,
    Manual = 2,
    Translator = 3,
    Ai = 4,
}
