/*
 * Wraps a single email address as a request payload.
 */
namespace Zalrator.Contracts.Shared;

public record RequestEmailDto(
    string Email);
