/*
 * Immutable record holding a user's id, email and display name.
 */
namespace Zalrator.Contracts.Shared;

public record BasicUserDto(
    string UserId,
    string Email,
    string DisplayName
);
