/// <summary>FSRS 複習評分</summary>
public enum FsrsGrade
{
    None = 0,
    /// <summary>
    /// Again to Easy use 1 to 4, and Learned and Skipped sit apart at 8 and 9.
    /// </summary>
    Again = 1,
    Hard = 2,
    Good = 3,
    Easy = 4,
    Learned = 8,
    Skipped = 9,
}
