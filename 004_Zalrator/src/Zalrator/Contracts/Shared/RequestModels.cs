/*
 * Plain data carriers for share targets, user profiles, profile and display-name updates, and
 * per-user language settings, with no logic beyond assignment.
 */
using System;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// The only constructor takes all three values, so callers must supply each one.
/// </summary>
public class ShareTargetBrief
{
  public string TargetUserId { get; set; }
  public string DisplayName { get; set; }
  public string Email { get; set; }

  public ShareTargetBrief(string targetUserId, string displayName, string email)
  {
    TargetUserId = targetUserId;
    DisplayName = displayName;
    Email = email;
  }
}

public class UserProfileDto
{
  public string DisplayName { get; set; }
  public string Email { get; set; }
  public string Culture { get; set; }
}

public class UpdateUserProfileDto
{
  public string DisplayName { get; set; }
  public string Email { get; set; }
  public string Culture { get; set; }
}

public class UpdateDisplayNameDto
{
  public string DisplayName { get; set; }
}

/// <summary>
/// Positional record: equality compares all eight values, including UpdatedAt.
/// </summary>
public record UserLanguageDto(
    string Uid,
    string Language,
    bool IsTarget,
    bool IsNative,
    bool IsGood,
    bool IsActive,
    bool IsToDelete,
    DateTime UpdatedAt
);
