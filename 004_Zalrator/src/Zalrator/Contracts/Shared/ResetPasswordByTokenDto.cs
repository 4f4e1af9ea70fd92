/*
 * Password reset input identified by a user id plus a token.
 */
namespace Zalrator.Contracts.Shared;

public record ResetPasswordByTokenDto(
    string UserId,
    string Token,
    string NewPassword
);
