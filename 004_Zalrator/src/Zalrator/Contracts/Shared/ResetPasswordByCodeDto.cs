/*
 * Password reset input identified by an email plus a code.
 */
namespace Zalrator.Contracts.Shared;

public record ResetPasswordByCodeDto(
    string Email,
    string Code,
    string NewPassword
);
