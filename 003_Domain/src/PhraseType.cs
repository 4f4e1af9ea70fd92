/// <summary>片語類型</summary>
public enum PhraseType
{
    /// <summary>
    /// Unknown is 0, the default when a phrase has no type set.
    /// </summary>
    Unknown = 0,
    Word = 1,
    Collocation = 2,
    Idiom = 3,
    Proverb = 4,
    Expression = 5,
}
