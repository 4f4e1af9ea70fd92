namespace Zalrator.Contracts.Shared;

public enum SegmentTokenKind
{
    Word = 0,
    Number = 1,
    Punctuation = 2,
    Whitespace = 3,
    Other = 4
}

public enum OverrideKind
{
    TargetChunks = 0,
    Native = 1,
    NativeChunks = 2
}

public enum GoogleAuthStatus
{
    Pending = 0,
    Success = 1,
    GoogleAlreadyLinked = 2,
    EmailExistsNeedLink = 3,
    NotRegistered = 4,
    Failed = 5
}

/// <summary>
/// Values are not contiguous: Skipped is 9, outside the 1 to 4 grades.
/// </summary>
public enum ReviewOutcome
{ Again = 1, Hard = 2, Good = 3, Easy = 4, Skipped = 9 }

/// <summary>
/// GuestRegistered: a guest account the server has registered (user id, no e-mail yet); the app
/// sends it to the registration page.
/// </summary>
public enum AccountStatus
{ None = 0, Anonymous = 1, Pending = 2, Verified = 3, Unauthorized = 4,
  Active = 5, GuestRegistered = 6 }
