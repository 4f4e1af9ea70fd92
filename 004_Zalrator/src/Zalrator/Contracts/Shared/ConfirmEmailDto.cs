/*
 * Pairs a user id with an email confirmation token.
 */
namespace Zalrator.Contracts.Shared;
public record ConfirmEmailDto(
    string UserId,
    string Token
);
