/*
 * Holds only the email for a forgotten-password request.
 */
namespace Zalrator.Contracts.Shared;

public record ForgetPasswordDto(
    string Email
);
