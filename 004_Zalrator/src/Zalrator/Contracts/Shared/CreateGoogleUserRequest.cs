/*
 * Immutable record holding the email, display name and Google subject for creating a user.
 */
namespace Zalrator.Contracts.Shared;

public record CreateGoogleUserRequest(
  string Email,
  string DisplayName,
  string GoogleSubject);
