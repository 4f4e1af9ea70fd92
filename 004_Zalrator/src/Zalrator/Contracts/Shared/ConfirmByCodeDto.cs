/*
 * Pairs a user id with a confirmation code to be checked.
 */
namespace Zalrator.Contracts.Shared;

public record ConfirmByCodeDto(
    string UserId,
    string Code
);
